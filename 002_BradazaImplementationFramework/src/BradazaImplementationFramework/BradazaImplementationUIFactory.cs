/*
 * Builds uGUI objects for avatar selection screens entirely from code at runtime. Icon and
 * background sprites are loaded lazily from Resources and cached in static fields shared by every
 * caller. CreateNewAvatarButton makes an invisible clickable area plus a disabled spotlight beside
 * it, both parented to the same object and named after the avatar's guid.
 * CreateMyAvatarItemForDesktop lays out one grid tile per call, placing it by column and row from
 * the numbers passed in. It wires the tile's root and its edit, duplicate and delete buttons back
 * onto the MyAvatarItem.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BradazaImplementationFramework
{
    public class BradazaImplementationUIFactory
    {
        /// <summary>
        /// Cache for GradientBackground. The getter reloads while the field is null, so a failed
        /// load is retried on every access. A destroyed sprite, which Unity compares equal to null,
        /// is also reloaded.
        /// </summary>
        static Sprite m_gradientbackground;
        public static Sprite GradientBackground
        {
            get
            {
                if (m_gradientbackground == null)
                {
                    m_gradientbackground = Resources.Load("gradient_background_2", typeof(Sprite)) as Sprite;
                }

                return m_gradientbackground;
            }
        }
        /// <summary>
        /// Follows the same lazy-load pattern as the gradient; each of the three icon properties
        /// caches its own sprite independently.
        /// </summary>
        static Sprite m_editIcon;
        public static Sprite EditIcon
        {
            get
            {
                if(m_editIcon == null)
                {
                    m_editIcon = Resources.Load("Icn_Edit@3x", typeof(Sprite)) as Sprite;
                }
                return m_editIcon;
            }
        }

        static Sprite m_duplicateIcon;
        public static Sprite DuplicateIcon
        {
            get
            {
                if (m_duplicateIcon == null)
                {
                    m_duplicateIcon = Resources.Load("Icn_Duplicate@3x", typeof(Sprite)) as Sprite;
                }
                return m_duplicateIcon;
            }
        }

        static Sprite m_deleteIcon;
        public static Sprite DeleteIcon
        {
            get
            {
                if(m_deleteIcon == null)
                {
                    m_deleteIcon = Resources.Load("Icn_Del@3x", typeof(Sprite)) as Sprite;
                }
                return m_deleteIcon;
            }
        }

        /// <summary>
        /// Only the button is returned. The spotlight is a sibling under avatarParent, reachable by
        /// its "Light For: " name with the same guid. Calling twice with one guid creates two of
        /// each, since nothing checks for existing objects.
        /// </summary>
        public static GameObject CreateNewAvatarButton(GameObject avatarParent, string guid, Vector2 position)
        {
            // Create button
            GameObject myAvatarButton = new GameObject("Button For: " + guid, typeof(Button));
            // Passing false keeps local values as set, so the anchored position and light offsets
            // below are taken in avatarParent's space rather than adjusted to preserve a world
            // position.
            myAvatarButton.transform.SetParent(avatarParent.transform, false);
            if (myAvatarButton.GetComponent<RectTransform>() == null)
            {
                myAvatarButton.AddComponent<RectTransform>();
            }
            Image buttonImage = myAvatarButton.AddComponent<Image>();
            // The clear colour hides the graphic, while the Image still serves as the button's
            // target graphic.
            buttonImage.color = Color.clear;

            RectTransform buttonRT = myAvatarButton.GetComponent<RectTransform>();
            buttonRT.anchoredPosition = position;
            // Sets a 175 by 275 area with its pivot at the bottom centre, so position marks the
            // middle of the area's bottom edge.
            buttonRT.sizeDelta = new Vector2(175f, 275f);
            buttonRT.pivot = new Vector2(.5f, 0);

            Button btn = myAvatarButton.GetComponent<Button>();
            btn.targetGraphic = myAvatarButton.GetComponent<Image>();

            // Create light as child of avatarParent
            GameObject myAvatarLight = new GameObject("Light For: " + guid, typeof(Light));
            myAvatarLight.transform.SetParent(avatarParent.transform, false);

            Light myAvatarLightComponent = myAvatarLight.GetComponent<Light>();
            myAvatarLightComponent.type = LightType.Spot;
            // Offsets are relative to the button position: 390 units above it and 230 units along
            // negative z. The 65 degree rotation about x tilts the light's forward (+z) axis
            // downward toward the button's plane.
            myAvatarLightComponent.transform.localPosition = new Vector3(position.x, position.y + 390, -230); // Move to the top
            myAvatarLightComponent.transform.localEulerAngles = new Vector3(65, 0, 0); // Face towards the avatar.
            myAvatarLightComponent.intensity = 18;
            myAvatarLightComponent.spotAngle = 62;
            myAvatarLightComponent.range = 3;
            // The light is created switched off, and nothing in this method enables it.
            myAvatarLightComponent.enabled = false;

            return myAvatarButton;
        }

        /// <summary>
        /// numberOfHorizontalSelections must be positive: zero gives non-finite anchors and then a
        /// DivideByZeroException in the integer row calculation. i is the tile's zero-based index
        /// across the whole grid.
        /// </summary>
        public static GameObject CreateMyAvatarItemForDesktop(MyAvatarItem myAvatarItem, GameObject scrollViewHolder, int currentNumberOfHorizontalSelections,
            int numberOfHorizontalSelections, float canvasWidth, int i)
        {
            // Avatar background object
            string guid = myAvatarItem.ID;

            GameObject myAvatarItemObject = new GameObject(guid);
            // Linking the item to its root before building children gives the item access to the
            // whole tile, including the buttons stored on it at the end.
            myAvatarItem.Parent = myAvatarItemObject;
            myAvatarItemObject.transform.SetParent(scrollViewHolder.transform, false);

            RectTransform myAvatarItemRectTransform = myAvatarItemObject.AddComponent<RectTransform>();
            // Computes the column position as a fraction of the parent's width. With 3 columns and
            // currentNumberOfHorizontalSelections 1, the anchors span x 0.333 to 0.667, and the
            // zero sizeDelta set below makes the tile exactly that wide. Both y anchors are 1,
            // which pins the tile to the parent's top.
            float startAnchorForHorizontalPosition = ((float)currentNumberOfHorizontalSelections / (float)numberOfHorizontalSelections);
            myAvatarItemRectTransform.anchorMin = new Vector2(startAnchorForHorizontalPosition, 1);
            myAvatarItemRectTransform.anchorMax = new Vector2(startAnchorForHorizontalPosition + (1f / (float)numberOfHorizontalSelections), 1);
            currentNumberOfHorizontalSelections++;
            if (currentNumberOfHorizontalSelections == numberOfHorizontalSelections)
            {
                currentNumberOfHorizontalSelections = 0;
            }
            myAvatarItemRectTransform.pivot = new Vector2(0, 1);
            myAvatarItemRectTransform.sizeDelta = new Vector2(0, 0);
            // Height follows width at a 0.7 ratio, so a tile 140 wide becomes 200 tall. The
            // top-left pivot makes it extend downward from its anchor.
            myAvatarItemObject.AddComponent<AspectRatioFitter>().aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
            myAvatarItemObject.GetComponent<AspectRatioFitter>().aspectRatio = 0.7f;// putting my AR is little bit off. Stretching Avatar image horizontally.
            float heightVal = canvasWidth / 0.7f;
            //Add to list, make it a scrollable view
            float verticalMoveVal = -(heightVal * (i / numberOfHorizontalSelections)); // Edit -> new height with (0.7);
            myAvatarItemRectTransform.anchoredPosition = new Vector2(0, verticalMoveVal);

            // add sprite to it
            GameObject myAvatarItemBackgroundObject = new GameObject("background", typeof(Image));
            myAvatarItemBackgroundObject.transform.SetParent(myAvatarItemObject.transform, false);
            RectTransform myAvatarItemBackgroundRT = myAvatarItemBackgroundObject.GetComponent<RectTransform>();
            // Stretched to all four edges with a zero sizeDelta, the gradient fills the tile
            // exactly. The white tint at 0.4 alpha only fades it.
            myAvatarItemBackgroundRT.anchorMin = new Vector2(0, 0);
            myAvatarItemBackgroundRT.anchorMax = new Vector2(1, 1);
            myAvatarItemBackgroundRT.sizeDelta = Vector2.zero;
            myAvatarItemBackgroundRT.anchoredPosition = Vector2.zero;
            myAvatarItemBackgroundObject.GetComponent<Image>().sprite = BradazaImplementationUIFactory.GradientBackground;
            myAvatarItemBackgroundObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.4f);

            // add image to name tag that has avatar image
            GameObject avatarImageObject = new GameObject("Avatar_Image", typeof(Image));
            avatarImageObject.transform.SetParent(myAvatarItemObject.transform, false);
            avatarImageObject.GetComponent<Image>().sprite = myAvatarItem.Image;
            RectTransform avatarImageObjectRT = avatarImageObject.GetComponent<RectTransform>();
            // The image spans the full width and is centred vertically with zero height. The
            // fitter then sets its height from the width using the component's unchanged aspect
            // ratio, so the picture sits centred in the tile.
            avatarImageObjectRT.anchorMin = new Vector2(0f, .5f);
            avatarImageObjectRT.anchorMax = new Vector2(1f, .5f);
            avatarImageObjectRT.sizeDelta = Vector2.zero;
            avatarImageObjectRT.pivot = new Vector2(.5f, .5f);
            avatarImageObject.AddComponent<AspectRatioFitter>().aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;

            avatarImageObjectRT.anchoredPosition = new Vector2(0, 0);
            float yPadVal = avatarImageObjectRT.anchoredPosition.y;

            // Create name tag
            GameObject myAvatarItemTextObject = new GameObject("Name", typeof(Text));
            myAvatarItemTextObject.transform.SetParent(myAvatarItemObject.transform, false);
            Text myAvatarItemText = myAvatarItemTextObject.GetComponent<Text>();
            myAvatarItemText.text = myAvatarItem.Name;
            // Best fit sizes the name between 20 and 15 points to fit the box. Unlike the sprites,
            // the font is loaded from Resources again on every call.
            myAvatarItemText.resizeTextForBestFit = true;
            myAvatarItemText.resizeTextMaxSize = 20;
            myAvatarItemText.resizeTextMinSize = 15;
            myAvatarItemText.font = (Font)Resources.Load("Gotham Font/GothamSSm-Light");
            myAvatarItemText.fontSize = 20;
            myAvatarItemText.color = new Color(1f, 1f, 1f, 0.4f);

            RectTransform myAvatarItemTextRT = myAvatarItemTextObject.GetComponent<RectTransform>();
            float textHeight = heightVal / 2f - yPadVal;
            myAvatarItemText.alignment = TextAnchor.UpperCenter;
            myAvatarItemTextRT.sizeDelta = new Vector2(-25, 40);
            myAvatarItemTextRT.anchoredPosition = new Vector2(0, 0);
            textHeight = 50;

            // The box is stretched along the top edge: the -25 width leaves 12.5 units of margin
            // on each side of the 40-unit-tall box. Pivot y 1.25 places the box's top a quarter of
            // its height, 10 units, below the tile's top edge.
            myAvatarItemTextRT.anchorMin = new Vector2(0, 1);
            myAvatarItemTextRT.anchorMax = new Vector2(1, 1);
            myAvatarItemTextRT.pivot = new Vector2(.5f, 1.25f);

            // Creates Edit button for the avatar item
            GameObject editButton = new GameObject("EditButton", typeof(Button));
            editButton.transform.SetParent(myAvatarItemObject.transform, false);
            RectTransform editButtonRT = editButton.AddComponent<RectTransform>();
            // Each of the three buttons follows this pattern: a transparent clickable area whose
            // width HeightControlsWidth derives from its 50-unit height (textHeight). Its icon
            // child fills only the middle 40 percent in each direction, using anchors 0.3 to 0.7.
            editButton.AddComponent<AspectRatioFitter>().aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
            editButton.GetComponent<Button>().targetGraphic = editButton.AddComponent<Image>();
            editButton.GetComponent<Image>().color = Color.clear;
            // Icon
            GameObject editButtonChildObject = new GameObject("edit_child", typeof(Image));
            editButtonChildObject.transform.SetParent(editButton.transform, false);
            editButtonChildObject.GetComponent<Image>().sprite = BradazaImplementationUIFactory.EditIcon;
            RectTransform editButtonChildObjectRT = editButtonChildObject.GetComponent<RectTransform>();
            editButtonChildObjectRT.anchorMin = new Vector2(.3f, .3f);
            editButtonChildObjectRT.anchorMax = new Vector2(.7f, .7f);
            editButtonChildObjectRT.sizeDelta = Vector2.zero;
            editButtonChildObjectRT.anchoredPosition3D = Vector2.zero;

            // Anchors span the left half of the bottom edge and the pivot is centred, which places
            // the edit button's centre at a quarter of the tile's width.
            editButtonRT.anchorMin = new Vector2(0, 0);
            editButtonRT.anchorMax = new Vector2(.5f, 0);
            editButtonRT.pivot = new Vector2(.5f, 0);
            editButtonRT.anchoredPosition = new Vector2(0, 0);
            editButtonRT.sizeDelta = new Vector2(0, textHeight);
            // Storing the button on the item lets it be reached without searching the tile's
            // hierarchy.
            myAvatarItem.EditButton = editButton.GetComponent<Button>();

            // Creates duplicate button for the avatar item
            GameObject duplicateButton = new GameObject("DuplicateButton", typeof(Button));
            duplicateButton.transform.SetParent(myAvatarItemObject.transform, false);
            RectTransform duplicateButtonRT = duplicateButton.AddComponent<RectTransform>();
            duplicateButton.AddComponent<AspectRatioFitter>().aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
            duplicateButton.GetComponent<Button>().targetGraphic = duplicateButton.AddComponent<Image>();
            duplicateButton.GetComponent<Image>().color = Color.clear;
            // Icon
            GameObject duplicateButtonChildObject = new GameObject("dup_child", typeof(Image));
            duplicateButtonChildObject.transform.SetParent(duplicateButton.transform, false);
            duplicateButtonChildObject.GetComponent<Image>().sprite = BradazaImplementationUIFactory.DuplicateIcon;
            RectTransform duplicateButtonChildObjectRT = duplicateButtonChildObject.GetComponent<RectTransform>();
            duplicateButtonChildObjectRT.anchorMin = new Vector2(.3f, .3f);
            duplicateButtonChildObjectRT.anchorMax = new Vector2(.7f, .7f);
            duplicateButtonChildObjectRT.sizeDelta = Vector2.zero;
            duplicateButtonChildObjectRT.anchoredPosition3D = Vector2.zero;

            // Both x anchors at 0.5 with a centred pivot put the duplicate button in the middle of
            // the bottom edge.
            duplicateButtonRT.anchorMin = new Vector2(.5f, 0);
            duplicateButtonRT.anchorMax = new Vector2(.5f, 0);
            duplicateButtonRT.pivot = new Vector2(.5f, 0);
            duplicateButtonRT.anchoredPosition = new Vector2(0, 0);
            duplicateButtonRT.sizeDelta = new Vector2(0, textHeight);
            myAvatarItem.DuplicateButton = duplicateButton.GetComponent<Button>();

            // Creates delete button for the avatar item
            GameObject deleteButton = new GameObject("DeleteButton", typeof(Button));
            deleteButton.transform.SetParent(myAvatarItemObject.transform, false);
            RectTransform deleteButtonRT = deleteButton.AddComponent<RectTransform>();
            deleteButton.AddComponent<AspectRatioFitter>().aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
            deleteButton.GetComponent<Button>().targetGraphic = deleteButton.AddComponent<Image>();
            deleteButton.GetComponent<Image>().color = Color.clear;
            // Icon
            GameObject deleteButtonChildObject = new GameObject("del_child", typeof(Image));
            deleteButtonChildObject.transform.SetParent(deleteButton.transform, false);
            deleteButtonChildObject.GetComponent<Image>().sprite = BradazaImplementationUIFactory.DeleteIcon;
            RectTransform deleteButtonChildObjectRT = deleteButtonChildObject.GetComponent<RectTransform>();
            deleteButtonChildObjectRT.anchorMin = new Vector2(.3f, .3f);
            deleteButtonChildObjectRT.anchorMax = new Vector2(.7f, .7f);
            deleteButtonChildObjectRT.sizeDelta = Vector2.zero;
            deleteButtonChildObjectRT.anchoredPosition3D = Vector2.zero;

            deleteButtonRT.anchorMin = new Vector2(1f, 0);
            deleteButtonRT.anchorMax = new Vector2(.5f, 0);
            deleteButtonRT.pivot = new Vector2(.5f, 0);
            deleteButtonRT.anchoredPosition = new Vector2(0, 0);
            deleteButtonRT.sizeDelta = new Vector2(0, textHeight);
            // All three buttons are now stored on the item alongside Parent; none has a click
            // listener attached in this method.
            myAvatarItem.DeleteButton = deleteButton.GetComponent<Button>();

            // Returns the tile root, which is already parented under scrollViewHolder.
            return myAvatarItemObject;
        }
    }
}
