/*
 * Flag values are distinct powers of two, so several update kinds combine into one value.
 */
using System;

namespace Veltalix.Forms
{
    [Flags]
    public enum AutocompleteUpdateType
    {
        TypeUpdate = 1,
        TextUpdate = 2,
        VisibilityUpdate = 4,
        ResultUpdate = 8
    }
}
