/*
 * Empty marker component that tags a game object as a replicant ship.
 */
using UnityEngine;

namespace TALRARIO
{
    public class ReplicantShipController : MonoBehaviour
    {
    }
}
