/*
 * Unity component tagging a GameObject with an integer weapon ID, default zero.
 */
using UnityEngine;

namespace ACTSystem
{
    public class ACTTagWeapon : MonoBehaviour 
    {
        public int WeaponID = 0;
    }
}
