/*
 * Declares an empty class that implements no splitter interface.
 */
namespace Microsoft.OBNORA.BinScope.Plugins
{
    class ZipSplitter
    {
        public ZipSplitter()
        {
        }
    }
}
