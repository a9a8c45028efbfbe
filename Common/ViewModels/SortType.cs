namespace Common.ViewModels
{
    /// <summary>
    /// How a <see cref="ViewModelSearchable{T}"/> orders its items; several members have two names, as callers name them.
    /// </summary>
    public enum SortType
    {
        /// <summary>By the order-by text, in the order direction.</summary>
        SortDefault,
        /// <summary>By the order-by text, natural order (numbers inside texts by value).</summary>
        SortAlphabetical,
        Alphabetical,
        nameasc,
        /// <summary>By the order-by text, ascending or descending whatever the order direction.</summary>
        Ascending,
        Descending,
        SortNumericInteger,
        Number,
        SortNumericDecimal,
        SortDate,
        Date,
        /// <summary>By deadline, those without one last.</summary>
        SortDeadline,
        /// <summary>As given.</summary>
        None,
        OriginalOrder,
        /// <summary>By date, in the order direction (the work-order lists).</summary>
        Desc = SortDate
    }
}
