/*
 * Data shapes for a footer: a list of parts, each with start and end offsets, an output file name
 * and an MD5 string.
 */
using System.Collections.Generic;

namespace EvveLio.DataTransfer
{
    class MultiFooterItem
    {
        public int start { get; set; }
        public int end { get; set; }
        public string output_filename { get; set; }
        public string md5 { get; set; }
    }

    class MultiFooter
    {
        public List<MultiFooterItem> parts { get; set; }
    }
}
