/*
 * Holds currency code string constants, here the lowercase code for US dollars.
 */
namespace Mobile.Core
{
    public static class CurrencyCodes
    {

        public const string DollarsUS = "usd";

    }

}
