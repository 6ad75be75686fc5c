namespace Mobile.Core.Services.Solnenia
{
    /// <summary>
    /// One OData query: the entity set and the query options. Page is 1-based, so page 2 with
    /// RowCount 50 asks for rows 51 to 100 ($top=50&amp;$skip=50). Paths in Expand, Select and
    /// OrderBy may be written with '.', e.g. "CommissionRun.Period"; they are sent with '/'.
    /// </summary>
    public class ODataRequest
    {
        public const int DefaultRowCount = 100;

        public ODataRequest(int page = 1, int rowcount = DefaultRowCount)
        {
            Page = page;
            RowCount = rowcount;
        }

        /// <summary>
        /// The entity set, e.g. "Periods".
        /// </summary>
        public string Entity { get; set; }

        /// <summary>
        /// The $filter text; an ODataFilter converts to it.
        /// </summary>
        public string Where { get; set; }

        /// <summary>
        /// $orderby, e.g. "TotalScore desc".
        /// </summary>
        public string OrderBy { get; set; }

        /// <summary>
        /// $expand: comma-separated navigation paths.
        /// </summary>
        public string Expand { get; set; }

        /// <summary>
        /// $select: comma-separated properties.
        /// </summary>
        public string Select { get; set; }

        public int Page { get; set; }

        /// <summary>
        /// Rows per page ($top); 0 or less asks for every row in one answer.
        /// </summary>
        public int RowCount { get; set; }

        /// <summary>
        /// The same query for another page.
        /// </summary>
        public ODataRequest ForPage(int page)
        {
            var copy = (ODataRequest)MemberwiseClone();
            copy.Page = page;
            return copy;
        }
    }
}
