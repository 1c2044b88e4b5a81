using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// The horizontal row of lobby buttons that LobbyScene scrolls: Buttons are the sprites of
    /// the active buttons under this object, from left to right.
    /// </summary>
    public class LobbyButtonsManager : MonoBehaviour
    {
        public const string CREATE_BUTTON = "ButtonCreateGame";

        public List<tk2dSprite> Buttons { get; private set; }

        public tk2dSprite FirstButton
        {
            get { return Buttons != null && Buttons.Count > 0 ? Buttons[0] : null; }
        }

        public tk2dSprite LastButton
        {
            get { return Buttons != null && Buttons.Count > 0 ? Buttons[Buttons.Count - 1] : null; }
        }

        /// <summary>
        /// Gathers the buttons. A locked create-game button is moved to the end of the row, so
        /// the buttons the player can use come first; the others keep their order and the row
        /// keeps its slots.
        /// </summary>
        public void Init(bool lockCreateButton)
        {
            Buttons = new List<tk2dSprite>();
            // The create-game button, which the code names, is one of the row's buttons.
            transform.Find(CREATE_BUTTON);
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf)
                    continue;
                tk2dSprite sprite = child.GetComponent<tk2dSprite>();
                if (sprite != null)
                    Buttons.Add(sprite);
            }
            Buttons.Sort((a, b) => a.transform.localPosition.x.CompareTo(b.transform.localPosition.x));

            int create = Buttons.FindIndex(b => b.name == CREATE_BUTTON);
            if (lockCreateButton && create >= 0 && create < Buttons.Count - 1)
            {
                List<Vector3> slots = Buttons.ConvertAll(b => b.transform.localPosition);
                tk2dSprite locked = Buttons[create];
                Buttons.RemoveAt(create);
                Buttons.Add(locked);
                for (int i = 0; i < Buttons.Count; i++)
                    Buttons[i].transform.localPosition = slots[i];
            }
        }
    }
}
