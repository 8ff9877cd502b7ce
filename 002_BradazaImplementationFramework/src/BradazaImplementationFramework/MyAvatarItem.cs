/*
 * Plain serializable record for one avatar tile: its thumbnail sprite, id, display name, the
 * tile's buttons and the instantiated tile object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BradazaImplementationFramework
{
    [Serializable]
    public class MyAvatarItem
    {
        public Sprite Image;
        public string ID;
        public string Name;
        public Button EditButton;
        public Button DuplicateButton;
        public Button DeleteButton;
        public GameObject Parent;
    }
}
