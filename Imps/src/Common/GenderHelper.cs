/*
 * Converts Gender to and from Chinese text: a plain label, a form of address, and a parser that
 * accepts several spellings.
 */
using System;

namespace Imps.Common
{
    public class GenderHelper
    {
        static public string Gender2Str(Gender gender)
        {
            switch (gender)
            {
                case Gender.Unknown:
                    return string.Empty;

                case Gender.Male:
                    return "男";

                case Gender.Female:
                    return "女";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gives 先生 (Mr.) or 女士 (Ms.), and an empty string for Unknown and any other value.
        /// </summary>
        static public string Gender2Title(Gender gender)
        {
            switch (gender)
            {
                case Gender.Unknown:
                    return string.Empty;

                case Gender.Male:
                    return "先生";

                case Gender.Female:
                    return "女士";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Trims first, then matches exact, case-sensitive spellings: M, m, 1 or 男 give Male, and
        /// F, f, 0 or 女 give Female. Anything else, including null, empty or "male", gives Unknown.
        /// </summary>
        static public Gender Str2Gender(string genderStr)
        {
            if (genderStr == null)
            {
                return Gender.Unknown;
            }
            switch (genderStr.Trim())
            {
                case "":
                    return Gender.Unknown;

                case "M":
                case "m":
                case "1":
                case "男":
                    return Gender.Male;

                case "F":
                case "f":
                case "0":
                case "女":
                    return Gender.Female;

                default:
                    return Gender.Unknown;
            }
        }

        /// <summary>
        /// Returns true and the opposite gender for Male or Female. For any other value it returns
        /// false and sets Unknown, because an out parameter must be assigned on every path.
        /// </summary>
        static public bool GetIsomerismGender(Gender srcGender, out Gender isomerismGender)
        {
            switch (srcGender)
            {
                case Gender.Male:
                    isomerismGender = Gender.Female;
                    return true;

                case Gender.Female:
                    isomerismGender = Gender.Male;
                    return true;

                default:
                    isomerismGender = Gender.Unknown;
                    return false;
            }
        }
    }
}
