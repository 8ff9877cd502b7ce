/*
 * Event-argument classes for item creation: each constructor runs the base constructor, then sets
 * itemType to the item type it carries.
 */
namespace Bradaza.Asset {
    class AvatarItemCreationEventArgs : ItemCreationEventArgs {
        public AvatarItem itemCreated;
        public AvatarItemCreationEventArgs() : base() {
            this.itemType = typeof(AvatarItem);
        }
    }
}
    
namespace Bradaza.Asset {
    class EyeItemCreationEventArgs : ItemCreationEventArgs {
        public EyeItem itemCreated;
        public EyeItemCreationEventArgs() : base() {
            this.itemType = typeof(EyeItem);
        }
    }
}

namespace Bradaza.Asset {
    class StagedAvatarCreationEventArgs : ItemCreationEventArgs {
        public AvatarItem createdAvatar;
        public FigureItem createdAvatarFigure;
        public PrimitiveAvatarSchematicContainer avatarSchematicCon;
        public StagedAvatarCreationEventArgs() : base() {
            // Reports AvatarItem like AvatarItemCreationEventArgs, so itemType alone cannot tell a
            // staged creation from a plain one.
            this.itemType = typeof(AvatarItem);
        }
    }
}
