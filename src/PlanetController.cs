/*
 * Empty marker component that tags a game object as a planet.
 */
using UnityEngine;

namespace TALRARIO
{
    public class PlanetController : MonoBehaviour
    {
    }
}
