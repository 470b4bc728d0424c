/*
 * Wraps a cipher transform that is built on first use. It prefers a native transform when
 * _skipNative is false and one can be created, and otherwise uses a managed CipherTransform. The
 * holder records whether the current transform is the native one that may fall back. When that
 * transform throws inside Transform, SwitchToManaged disposes it and installs a managed transform,
 * and the call is retried once. Start and Finish are fixed at construction from the primary
 * server's key size.
 */
using System;
using System.Security.Cryptography;

internal sealed class LazyTransform : ICipherTransform, IDisposable
{
    private readonly ServerPair _servers;
    private readonly bool _managedMode;
    private readonly bool _skipNative;
    private readonly int _startSize;
    private readonly int _finishSize;
    private TransformHolder _holder;
    private bool _initialized;
    private readonly object _syncRoot = new object();

    public LazyTransform(bool managedMode, ServerPair servers, bool skipNative = false)
    {
        _managedMode = managedMode;
        _servers = servers;
        _skipNative = true;
        int keySize = servers.GetPrimary().GetKeySize();
        // For a 2048-bit key, managed mode gives start (2047)/8 = 255 and finish (2055)/8 = 256;
        // the other mode swaps them to 256 and 255.
        _startSize = ComputeStartSize(keySize, managedMode);
        _finishSize = ComputeFinishSize(keySize, managedMode);
    }

    public bool IsManagedMode()
    {
        return _managedMode;
    }

    public int Start
    {
        get { return _startSize; }
    }

    public int Finish
    {
        get { return _finishSize; }
    }

    private static int ComputeStartSize(int keySize, bool managedMode)
    {
        if (managedMode)
            return (keySize - 1) / 8;
        return (keySize + 7) / 8;
    }

    private static int ComputeFinishSize(int keySize, bool managedMode)
    {
        if (managedMode)
            return (keySize + 7) / 8;
        return (keySize - 1) / 8;
    }

    public int Transform(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, RandomNumberGenerator random)
    {
        EnsureInitialized();
        TransformHolder holder = _holder;
        try
        {
            return holder.Transform.Transform(input, inputOffset, inputCount, output, outputOffset, random);
        }
        catch when (holder.IsFallback)
        {
            // Only a failure of the fallback-capable transform is caught here. Errors from a
            // managed transform propagate, and so does a second failure after the switch.
            SwitchToManaged();
            holder = _holder;
            return holder.Transform.Transform(input, inputOffset, inputCount, output, outputOffset, random);
        }
    }

    private void SwitchToManaged()
    {
        lock (_syncRoot)
        {
            TransformHolder holder = _holder;
            // Another thread may already have switched while this one waited for the lock; the
            // managed transform it installed is then kept.
            if (!holder.IsFallback)
                return;

            try
            {
                // Errors while disposing the failed transform are ignored so that the switch still
                // completes.
                IDisposable disposable = holder.Transform as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
            catch
            {
            }

            ICipherTransform managed = CreateManagedTransform(_managedMode, _servers);
            if (managed == null)
                throw new InvalidOperationException();
            _holder = new TransformHolder { IsFallback = false, Transform = managed };
        }
    }

    private void EnsureInitialized()
    {
        if (_initialized)
            return;

        lock (_syncRoot)
        {
            // Re-checked under the lock so that concurrent first calls build only one transform;
            // _initialized is set only after _holder has been assigned.
            if (_initialized)
                return;

            ICipherTransform transform;
            if (!_skipNative && (transform = CreateNativeTransform(_managedMode, _servers)) != null)
            {
                _holder = new TransformHolder { IsFallback = true, Transform = transform };
            }
            else
            {
                transform = CreateManagedTransform(_managedMode, _servers);
                if (transform == null)
                    throw new InvalidOperationException();
                _holder = new TransformHolder { IsFallback = false, Transform = transform };
            }
            _initialized = true;
        }
    }

    protected ICipherTransform CreateManagedTransform(bool managedMode, ServerPair servers)
    {
        return new CipherTransform(managedMode, servers);
    }

    protected ICipherTransform CreateNativeTransform(bool managedMode, ServerPair servers)
    {
        return NativeTransform.Create(managedMode, servers);
    }

    public void Dispose()
    {
        // Before the first Transform call _holder is null and nothing is disposed; the holder is
        // dropped only when its transform implements IDisposable.
        IDisposable disposable = _holder?.Transform as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
            _holder = null;
        }
    }

    private sealed class TransformHolder
    {
        public bool IsFallback;
        public ICipherTransform Transform;
    }
}
