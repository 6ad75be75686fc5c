/*
 * Integer constants naming department IDs. Each value is a fixed code compared by number, so
 * changing one breaks any stored or remote ID that matches it.
 */
namespace Mobile.Core
{
    public static class Departments
    {

        public const int SolneniaAdmin = 1;
        public const int MELTANIAExecutiveManagement = 2;
        public const int MELTANIAProgramming = 3;
        public const int MELTANIACustomerService = 4;
        public const int MELTANIACustomerServiceLevel2 = 5;
        public const int MELTANIACustomerServiceLevel3 = 6;
        /// <summary>
        /// The numbering skips 7, and no constant here maps to it.
        /// </summary>
        public const int MELTANIAMarketingDept = 8;
        public const int MELTANIAWarehouseDept = 9;
        public const int MELTANIAMexicoManagment = 10;
        public const int MELTANIAMexicoEmployees = 11;
        public const int MELTANIAColombiaManagment = 12;
        public const int MELTANIAColombiaEmployees = 13;
        public const int MELTANIAHoustomManagement = 14;
        public const int MELTANIAHoustonEmloyees = 15;
        public const int MELTANIACaliforniaManagement = 16;
        public const int MELTANIACaliforniaEmployeees = 17;

    }

}
