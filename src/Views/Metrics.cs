/*
 * Holds one lazily created, shared width and height, which callers reach through Current.
 */
namespace Mobile.Core.Views
{
    public class Metrics
    {
        public static Metrics Current
        {
            get { return _current ?? (_current = new Metrics()); }
        }
        private static Metrics _current;

        protected Metrics()
        {
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }
}
