/*
 * Holds one product's code, discount, remote image and local image path for binding; only
 * LocalImage raises change notification, and only when its value differs, so the view sees later
 * changes to the other three only if it reads them again.
 */
using TS.MvvmLight;

public sealed class ProductInfo2 : BindBase
{
    private string code;

    private double discount;

    private string image;

    private string localImage;

    /// <summary>商品编号</summary>
    public string Code
    {
        get => code;
        set => code = value;
    }

    /// <summary>折扣</summary>
    public double Discount
    {
        get => discount;
        set => discount = value;
    }

    /// <summary>图片</summary>
    public string Image
    {
        get => image;
        set => image = value;
    }

    /// <summary>本地图片</summary>
    public string LocalImage
    {
        get => localImage;
        set
        {
            if (localImage != value)
            {
                localImage = value;
                RaisePropertyChanged(nameof(LocalImage));
            }
        }
    }
}
