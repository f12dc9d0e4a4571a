/*
 * Maps an item subtype to the image category used for its picture: guns and wings have their own,
 * and every other subtype falls back to ItemInventory.
 */
namespace Studio.BC
{
    public static class BCResourceUtils
    {
        public static EnumDynamicImageType GetDynamicImageTypeFromSubType(this EnumItemSubType subType)
        {
            switch (subType)
            {
                case EnumItemSubType.Gun:
                    return EnumDynamicImageType.Gun;
                case EnumItemSubType.Wing:
                    return EnumDynamicImageType.Wing;
                default:
                    return EnumDynamicImageType.ItemInventory;
            }
        }
    }
}
