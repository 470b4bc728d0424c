using System;
using SytaRel.Models;
using TS.MvvmLight;
using System.Windows.Threading;
using System.Windows;
using TS.MvvmLight.Recipients;
using TS.MvvmLight.Command;
using TS.MvvmLight.Enums;
using TS.MvvmLight.Helpers;
using TS.MvvmLight.Messaging;

/// <summary>
/// Holds the six typed segments of a recovery key so the view can bind one box to each segment.
/// </summary>
public sealed class ProductKeyInput : TS.MvvmLight.BindBase
{
    private string _one;
    private string _two;
    private string _three;
    private string _four;
    private string _five;
    private string _six;


    private bool _isFocused = true;
    public bool IsFocused
    {
        get { return _isFocused; }
        set
        {
            if (_isFocused != value)
            {
                _isFocused = value;
                RaisePropertyChanged("IsFocused");
            }
        }
    }

    public string One
    {
        get { return _one; }
        set
        {
            if (_one != value)
            {
                _one = value;
                RaisePropertyChanged("One");
            }
        }
    }

    public string Two
    {
        get { return _two; }
        set
        {
            if (_two != value)
            {
                _two = value;
                RaisePropertyChanged("Two");
            }
        }
    }

    public string Three
    {
        get { return _three; }
        set
        {
            if (_three != value)
            {
                _three = value;
                RaisePropertyChanged("Three");
            }
        }
    }

    public string Four
    {
        get { return _four; }
        set
        {
            if (_four != value)
            {
                _four = value;
                RaisePropertyChanged("Four");
            }
        }
    }

    public string Five
    {
        get { return _five; }
        set
        {
            if (_five != value)
            {
                _five = value;
                RaisePropertyChanged("Five");
            }
        }
    }

    public string SixthSegment
    {
        get { return _six; }
        set
        {
            if (_six != value)
            {
                _six = value;
                RaisePropertyChanged("SixthSegment");
            }
        }
    }

    /// <summary>
    /// Returns an empty string unless all six segments hold non-whitespace text. The caller treats
    /// empty as "no key entered".
    /// </summary>
    public string BuildKey()
    {
        if (String.IsNullOrWhiteSpace(One) || String.IsNullOrWhiteSpace(Two) ||
           String.IsNullOrWhiteSpace(Three) || String.IsNullOrWhiteSpace(Four) ||
           String.IsNullOrWhiteSpace(Five) || String.IsNullOrWhiteSpace(SixthSegment))
        {
            return string.Empty;
        }

        // Segments are joined with no separator, in order One through SixthSegment.
        return One + Two + Three + Four + Five + SixthSegment;
    }

    /// <summary>
    /// Clears every segment and moves focus back to the first box.
    /// </summary>
    public void Reset()
    {
        One = string.Empty;
        Two = string.Empty;
        Three = string.Empty;
        Four = string.Empty;
        Five = string.Empty;
        SixthSegment = string.Empty;

        //复制粘贴时候，焦点设定猜无效~~~
        IsFocused = false;
        // Toggling false then true makes the property raise a change each time, so the view sees a
        // new focus request even when IsFocused was already true.
        IsFocused = true;
    }
}
