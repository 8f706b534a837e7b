/*
 * Numbers each kind of font set with a uint code; User and Player are aliases, so ToString on
 * those values may print either name.
 */
namespace Eldalor.Orm
{
    public static class EntityEnums
    {
        public enum SetType : uint
        {
            /// <summary>
            /// Cast from a character, so its code is 78, outside the 1 to 12 run of the other
            /// members.
            /// </summary>
            EveryeSet = (uint)'N',
            MyFontSet = 1,
            ImportFontsSet = 2,
            SmartSet = 3,
            SharedFontsSet = 4,
            SystemFontsSet = 5,
            ActiveFontSet = 6,
            AutoActivatedFontsSet = 7,
            PlayerFontsSet = 8,
            AllFontsSet = 9,
            AllImportedFontsSet = 10,
            AdobeTypekitFontsSet = 11,
            SkyFontsSet = 12,
            // Names that callers outside this program use for the same values.
            User = MyFontSet, Player = PlayerFontsSet
        }
    }
}
