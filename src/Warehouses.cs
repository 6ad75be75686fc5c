/*
 * Integer warehouse IDs, one for each region, plus Default at 1 and a pre-sale warehouse at 21.
 */
namespace Mobile.Core
{
    public static class Warehouses
    {

        public const int Default = 1;
        public const int MELTANIAWarehouse = 2;
        public const int India = 3;
        public const int Mexico = 4;
        public const int ElSalvador = 5;
        public const int Colombia = 6;
        public const int Peru = 7;
        public const int Equador = 8;
        public const int CostaRica = 9;
        public const int Guatemala = 10;
        /// <summary>
        /// The numbering skips 11, and no constant here maps to it.
        /// </summary>
        public const int Europe = 12;
        public const int Thailand = 13;
        public const int Korea = 14;
        public const int Curacao = 15;
        public const int DominicanRepublic = 16;
        public const int Bolivia = 17;
        public const int Japan = 18;
        public const int Ghana = 19;
        public const int Philippines = 20;
        public const int PreSaleWarehouse = 21;

    }
}
