/*
 * Lists store filter kinds; Unknown comes first, so it is the default value.
 */
using System;

namespace TalvoTia.Model
{
    public enum StoreFilterType
    {
        Unknown,
        Type,
        Opening,
        Category
    }
}
