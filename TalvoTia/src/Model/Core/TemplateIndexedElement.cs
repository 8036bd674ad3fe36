/*
 * Requires a read-only string id plus an Index that callers may set.
 */
using System;

namespace TalvoTia.Model.Core
{
    public interface TemplateIndexedElement
    {
        string ElementId { get; }

        int Index { get; set; }
    }
}
