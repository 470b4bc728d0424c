/*
 * Wraps a settable list of ProductInfo2 items, which stays null until assigned.
 */
using System.Collections.Generic;

public sealed class RepairQueue
{
    private List<ProductInfo2> _items;

    public List<ProductInfo2> Items
    {
        get => _items;
        set => _items = value;
    }
}
