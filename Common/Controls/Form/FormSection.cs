/*
 * A titled group of form entries with an identifier; Children starts as an empty list rather than
 * null.
 */
using System.Collections.Generic;

namespace Common.Controls.Form
{
    public class FormSection
    {
        public string UID { get; set; }

        public string Title { get; set; }

        public List<FormEntry> Children { get; set; } = new List<FormEntry>();
    }
}
