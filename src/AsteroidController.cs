/*
 * Empty marker component that tags a game object as an asteroid.
 */
using UnityEngine;

namespace TALRARIO
{
    public class AsteroidController : MonoBehaviour
    {
    }
}
