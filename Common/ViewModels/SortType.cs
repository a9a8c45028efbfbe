namespace Common.ViewModels
{
    // Several members have two names, as callers name them
    public enum SortType
    {
        SortDefault,
        SortAlphabetical,
        Alphabetical,
        nameasc,
        Ascending,
        Descending,
        SortNumericInteger,
        Number,
        SortNumericDecimal,
        SortDate,
        Date,
        SortDeadline,
        None,
        OriginalOrder,
        Desc = SortDate
    }
}
