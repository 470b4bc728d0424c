/*
 * Wraps a MethodBase in the CopyableBase hierarchy, so it can be read or written as an untyped
 * object, copied from another wrapper or cloned. GetFunctionPointer exposes the native entry point
 * of the held method.
 */
using System;
using System.Reflection;

sealed class MethodWrapper : CopyableBase
{
    MethodBase method;

    public MethodBase GetMethod()
    {
        return method;
    }

    public void SetMethod(MethodBase value)
    {
        method = value;
    }

    /// <summary>
    /// 获取函数指针
    /// </summary>
    /// <returns></returns>
    public IntPtr GetFunctionPointer()
    {
        // Throws a NullReferenceException if no method has been set.
        return GetMethod().MethodHandle.GetFunctionPointer();
    }


    #region CopyableBase 成员

    [System.Runtime.CompilerServices.SpecialName]
    public override object __n8a165a22c51ac9f0c3f6dacb()
    {
        return GetMethod();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override void __n8a165a22c51ac9f0c3f6dacb(object value)
    {
        SetMethod((MethodBase)value);
    }

    public override CopyableBase __n8a165a22c51ac9f0c3f6dacb(CopyableBase source)
    {
        // The value from source.juf() is passed to this.ccp before the check, so it is applied
        // even when the check then throws.
        this.ccp(source.juf());
        if (source.ccp() != 21)
        {
            throw new ArgumentOutOfRangeException();
        }
        // The cast throws InvalidCastException if source is not a MethodWrapper.
        SetMethod(((MethodWrapper)source).GetMethod());
        return this;
    }

    public override CopyableBase Clone()
    {
        MethodWrapper copy = new MethodWrapper();
        // The clone shares the same MethodBase reference.
        copy.SetMethod(method);
        copy.ccp(juf());
        return copy;
    }
    #endregion
}
