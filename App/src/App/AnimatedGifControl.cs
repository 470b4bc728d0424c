/*
 * Hosts an animated GifImage as the content of a ContentControl, exposing Stretch,
 * StretchDirection and Uri as dependency properties that are copied onto the image when the
 * control loads. The static constructor checks once whether a GifImage can be constructed and
 * caches the answer, and both the load and unload handlers do nothing when that check failed. A
 * fresh image is built and started on each Loaded event and disposed on Unloaded, so property
 * changes made after load do not reach the running image.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using TS;
using TS.Gif;
using SytaRel;

namespace App
{
  [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
  public sealed class AnimatedGifControl : System.Windows.Controls.ContentControl
  {
    #region Fields

    public static readonly DependencyProperty StretchProperty;
    public static readonly DependencyProperty StretchDirectionProperty;
    public static readonly DependencyProperty UriProperty;
    /// <summary>
    /// Set only by the static constructor and read by the instance handlers through IsGifSupported.
    /// </summary>
    private static bool __indicateSupportGif = false;

    #endregion Fields

    #region Constructors

    static AnimatedGifControl()
    {
      StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(AnimatedGifControl), new PropertyMetadata(Stretch.Uniform));
      StretchDirectionProperty = DependencyProperty.Register("StretchDirection", typeof(StretchDirection), typeof(AnimatedGifControl), new PropertyMetadata(StretchDirection.Both));
      UriProperty = DependencyProperty.Register("Uri", typeof(Uri), typeof(AnimatedGifControl), new PropertyMetadata(null));

      // Runs after the property registrations, so the check happens once, before any instance is
      // created.
      SetGifSupported(CanCreateGifImage());
    }

    public AnimatedGifControl()
      : base()
    {
      try
      {
        this.FocusVisualStyle = null;
        this.Background = null;
        // Removing before adding keeps each handler attached at most once.
        this.Loaded -= this.OnLoaded;
        this.Unloaded -= this.OnUnloaded;
        this.Loaded += this.OnLoaded;
        this.Unloaded += this.OnUnloaded;
      }
      catch
      {
      }
    }

    #endregion Constructors

    #region Properties

    public Stretch Stretch
    {
      get
      {
        return (Stretch)GetValue(StretchProperty);
      }
      set
      {
        SetValue(StretchProperty, value);
      }
    }

    public StretchDirection StretchDirection
    {
      get
      {
        return (StretchDirection)GetValue(StretchDirectionProperty);
      }
      set
      {
        SetValue(StretchDirectionProperty, value);
      }
    }

    public Uri Uri
    {
      get
      {
        return (Uri)GetValue(UriProperty);
      }
      set
      {
        SetValue(UriProperty, value);
      }
    }

    public static bool IsGifSupported()
    {
      return __indicateSupportGif;
    }

    private static void SetGifSupported(bool value)
    {
      __indicateSupportGif = value;
    }

    [System.Security.SecurityCritical]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    private static bool CanCreateGifImage()
    {
      // Success is judged solely by whether constructing a GifImage throws; the instance itself is
      // discarded.
      try
      {
        var gif = new GifImage
        {
          FlowDirection = FlowDirection.LeftToRight
        };

        // 测试一下是否支持
        return true;
      }
      catch
      {
      }

      return false;
    }
    #endregion Properties

    #region Methods

    [System.Security.SecurityCritical]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      GifImage image = null;

      try
      {
        if (IsGifSupported())
        {
          // Properties are copied only at this point; Width and Height come from this control, so
          // NaN values for unset sizes pass through as they are.
          image = new GifImage
          {
            Stretch = Stretch,
            StretchDirection = StretchDirection,
            Width = this.Width,
            Height = this.Height,
            Uri = Uri
          };

          image.StartAnimate();

          // Content is replaced on every load, so a reload after an unload gets a new image rather
          // than the one disposed in OnUnloaded.
          this.Content = image;
        }
      }
      catch
      {
      }
    }

    [System.Security.SecurityCritical]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      try
      {
        if (IsGifSupported())
        {
          // Only content that is a GifImage is disposed; Content itself is left set.
          var gifPlayer = this.Content as GifImage;
          if (null != gifPlayer)
          {
            gifPlayer.Dispose();
          }
        }
      }
      catch
      {
        return;
      }
    }
    #endregion Methods
  }
}
