/*
 * Empty MonoBehaviour base that the effect components here derive from.
 */
using UnityEngine;

public class FXBehaviour : MonoBehaviour
{

    public FXBehaviour()
    {
    }
}
