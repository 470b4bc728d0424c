/*
 * Sends partition commands to the peer of this PipeClientBase2 channel through one shared
 * instance. Each public call runs IoctlCommand on a long-running task and waits a fixed time: 40
 * s, or 15 s for the access check. On timeout the client disposes itself and returns a fallback of
 * nothing, null or false. Errors inside a task are logged under Name.
 */
using System;
using System.IO;

using TS.Common;
using TS.Common.Common;
using SytaRel.Models;

public sealed class DiskPartitionProbe : PipeClientBase2
{
    #region [ Field ]

    private static DiskPartitionProbe m_GetInstance;
    private static readonly object sync = new object();

    #endregion

    #region [ Property ]

    public override string Name => DecodeBase64(RuntimeGuard.Decrypt(2051072977));

    /// <summary>
    /// Both pipe names end in InstanceId after a common separator, so each running app instance
    /// talks over its own pair of pipes.
    /// </summary>
    public override string InPipeName => DecodeBase64(RuntimeGuard.Decrypt(2051072946)) + RuntimeGuard.Decrypt(2051021783) + NativeMethods2.InstanceId;

    public override string OutPipeName => DecodeBase64(RuntimeGuard.Decrypt(2051072867)) + RuntimeGuard.Decrypt(2051021783) + NativeMethods2.InstanceId;

    public override string ProcessArguments => RuntimeGuard.Decrypt(2051072848) + NativeMethods2.InstanceId;

    public override uint PipeBufferSize => 1048576u;

    #endregion

    #region [ Interface ]

    /// <summary>
    /// Double-checked lock: the outer null test skips locking once the instance exists, and the
    /// inner test stops two racing first callers from each building one.
    /// </summary>
    public static DiskPartitionProbe GetInstance()
    {
        if (m_GetInstance == null)
        {
            lock (sync)
            {
                if (m_GetInstance == null)
                    m_GetInstance = new DiskPartitionProbe();
            }
        }

        return m_GetInstance;
    }

    public void InvokeWithTimeout(DiskPartition selectePartition)
    {
        var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
        {
            try
            {
                MsgResult @msgResult = IoctlCommand<DiskPartition>(selectePartition, EnumMsg4DDiG.SetCurrentPartition);
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, Name);
            }
        }, System.Threading.Tasks.TaskCreationOptions.LongRunning);

        // The command result is not returned; if the task is not done within 40 seconds the client
        // is disposed while the task may still be running.
        if (!task.Wait(TimeSpan.FromSeconds(40)))
        {
            this.Dispose();
        }
    }

    public DiskPartition GetPartitionWithTimeout(DiskPartition selectedPartition)
    {
        var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
        {
            var localBufferItem = default(DiskPartition);
            try
            {
                MsgResult @msgResult = IoctlCommand<DiskPartition>(selectedPartition, EnumMsg4DDiG.GetBufferPartition);
                // A reply whose CommandData is not a DiskPartition yields null, the same as an
                // exception does.
                localBufferItem = @msgResult.CommandData as DiskPartition;
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, Name);
            }

            return localBufferItem;
        }, System.Threading.Tasks.TaskCreationOptions.LongRunning);

        if (task.Wait(TimeSpan.FromSeconds(40)))
        {
            return task.Result;
        }

        Dispose();

        return null;
    }

    public bool IsPartitionAccessible(DiskPartition selectedPartition)
    {
        // Folder sources are checked on the file system directly, and no command is sent.
        if (selectedPartition.ScanPartitionType == DiskPartitionType.Folder)
        {
            return Directory.Exists(selectedPartition.DeviceId);
        }

        var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
        {
            var msgCommandRet = new MsgResult();
            try
            {
                msgCommandRet = IoctlCommand<DiskPartition>(selectedPartition, EnumMsg4DDiG.CheckPartitionSource);
                // Only a reply of boolean false counts as accessible; true, null or a non-bool
                // reply gives false, while an exception is logged and gives true.
                if (msgCommandRet.CommandData as bool? ?? true)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, Name);
            }

            return true;

        }, System.Threading.Tasks.TaskCreationOptions.LongRunning);

        if (task.Wait(TimeSpan.FromSeconds(15)))
        {
            return task.Result;
        }

        Dispose();

        return false;
    }

    #endregion
}
