/*
 * Component holding an array of sprites assigned in the inspector.
 */
using UnityEngine;

namespace Game.UI
{
	public class SpriteHolder : MonoBehaviour {

		public Sprite[] Sprites;
	}

}
