namespace Common.Models
{
    /// <summary>The kind of object a callout item stands for, when it is not a registration.</summary>
    public enum ItemType
    {
        ASSET
    }
}
