/*
 * Mounts a batch of evidence sources into the active case on a worker thread, then hands control
 * back to the owning form's UI thread. The constructors turn the input into MountSource entries
 * grouped by plugin id and set addedEvidenceCount to the number of sources. ThreadRun calls
 * CreateMountPoint for each source, decrements the count and writes a Trace entry on each success,
 * and sorts failures by exception type. When the loop ends it posts FinishCreateMountPoint through
 * BeginInvoke unless the shared flag says the form is closed. FinishCreateMountPoint reports
 * unsupported sources and sets DialogResult.OK only when every source mounted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using P2CModel.NativeWrappers;
using P2CModel.Nodes.Storage;
using P2CModel.Nodes.Storage.Case;
using System.Threading;
using P2CModel.Nodes;
using System.Diagnostics;
using P2CModel.NodesLogic;
using UtilsLib.Generic;

namespace CommanderControlLib.Forms
{
    public class MountPointThread
    {
        /// <summary>
        /// Plugin id to its sources, in insertion order; an empty key is passed to CreateMountPoint
        /// as null.
        /// </summary>
        private Dictionary<string, List<MountSource>> sources = new Dictionary<string,List<MountSource>>();
        private Form parentForm = null;
        /// <summary>
        /// Set when a Win32FailNativeException occurs during the current run; it makes
        /// FinishCreateMountPoint call ManualRefresh on a NewEvidenceForm.
        /// </summary>
        private bool lastMountWinError = false;
        P2CModel.NativeWrappers.Connection connection = null;
        /// <summary>
        /// Filled on the worker thread and read on the UI thread only after the BeginInvoke call at
        /// the end of ThreadRun.
        /// </summary>
        List<string> failedMountEvidences = new List<string>();
        /// <summary>
        /// Sources not yet mounted: 3 sources with 2 successful mounts leave 1, so the dialog
        /// result is not set.
        /// </summary>
        int addedEvidenceCount = 0;
        /// <summary>
        /// Shared closed flag that is also the lock object; true means the form must no longer be
        /// touched.
        /// </summary>
        private ObjectRef<bool> synClosed;

        /// <summary>
        /// The count rises once per listed source, so plugins with 2 and 3 sources give 5.
        /// </summary>
        public MountPointThread(Dictionary<string, List<string>> sources, MountSourceType mountSourceType, Form parentForm, Connection connection, ObjectRef<bool> formSyncLock)
        {
            this.sources = new Dictionary<string, List<MountSource>>();
            foreach (string plugin in sources.Keys)
            {
                this.sources.Add(plugin, new List<MountSource>());
                foreach (string src in sources[plugin])
                {
                    this.sources[plugin].Add(new MountSource(src, mountSourceType));
                    addedEvidenceCount++;
                }
            }

            this.parentForm = parentForm;
            this.connection = connection;
            this.synClosed = formSyncLock;
        }

        /// <summary>
        /// A null pluginId becomes the empty key because Dictionary does not accept null keys; the
        /// int type is cast to MountSourceType by MountSource without a range check.
        /// </summary>
        public MountPointThread(List<string> sources, int mountSourceType, string pluginId, Form parentForm, Connection connection, ObjectRef<bool> formSyncLock)
        {
            this.sources = new Dictionary<string, List<MountSource>>();
            if (pluginId == null)
                pluginId = string.Empty;
            this.sources.Add(pluginId, new List<MountSource>());
            foreach (string src in sources)
            {
                this.sources[pluginId].Add(new MountSource(src, mountSourceType));
            }
            // Duplicate entries in the list are counted and mounted separately.
            this.addedEvidenceCount = sources.Count;

            this.parentForm = parentForm;
            this.connection = connection;
            this.synClosed = formSyncLock;
        }

        /// <summary>
        /// The new thread is a foreground thread by default and runs ThreadRun; the Thread object
        /// is returned to the caller.
        /// </summary>
        public Thread Start()
        {
            Thread thread = new Thread(new ThreadStart(this.ThreadRun));

            thread.Start();
            return thread;
        }

        public void ThreadRun()
        {
            // Reset so an error from an earlier run does not trigger a refresh in this one.
            this.lastMountWinError = false;
            try
            {
                foreach (string plugin in sources.Keys)
                {
                    foreach (MountSource mountSource in sources[plugin])
                    {
                        // Each source has its own handler so one failure does not stop the
                        // remaining sources.
                        try
                        {
                            // CreateMountPoint returns the node through this reference; if it
                            // stays null the source is neither counted nor logged.
                            ObjectRef<MountPointNode> refMountPoint = new ObjectRef<MountPointNode>(null);
                            P2CModel.Model.Model.MainModel.ActiveCase.CaseNode.CreateMountPoint(mountSource.source, null, mountSource.mountSourceType, connection.IpAddress, connection.Port, plugin == "" ? null : plugin, refMountPoint);
                            MountPointNode mountPoint = refMountPoint.Value;
                            if (mountPoint != null)
                            {
                                addedEvidenceCount--;
                                // The entry lists the name, the source, the evidence type when a
                                // plugin was used, the storage types separated by spaces and then
                                // each logable parameter on its own tabbed line.
                                StringBuilder message = new StringBuilder();
                                string messageHeader = "NewEvidenceForm.Log.";
                                message.AppendFormat(Common.ResourceManager.GetMessage(messageHeader + "AddedEvidence"), mountPoint.Name);
                                message.Append("\r\n\t" + Common.ResourceManager.GetMessage(messageHeader + "Source"));
                                message.Append(mountPoint.Source);
                                if (mountPoint.PluginId != null)
                                {
                                    message.Append("\r\n\t" + Common.ResourceManager.GetMessage(messageHeader + "MountedAs"));
                                    message.Append(Common.ResourceManager.GetHeader("EvidenceType." + mountPoint.PluginId));
                                }
                                message.Append("\r\n\t" + Common.ResourceManager.GetMessage(messageHeader + "MountedStorage"));
                                foreach (StorageNode storageNode in mountPoint.Nodes)
                                {
                                    message.Append(storageNode.StorageType);
                                    message.Append(" ");
                                }
                                List<object> logableParams = mountPoint.GetLogableParams();
                                if (logableParams != null && logableParams.Count > 0)
                                {
                                    message.Append("\r\n\t" + Common.ResourceManager.GetMessage(messageHeader + "MountedParameters"));
                                    bool isFirst = true;
                                    foreach (object logableParam in logableParams)
                                    {
                                        if (isFirst)
                                        {
                                            isFirst = false;
                                        }
                                        else
                                        {
                                            message.Append("\r\n\t");
                                        }
                                        // Tabs inside a parameter are widened so its inner lines
                                        // sit under it; after the replace below, "a\tb" becomes
                                        // "a" plus eight spaces plus "b".
                                        message.Append(logableParam.ToString().Replace("\t", "\t    "));
                                    }
                                }
                                Trace.WriteLine(message.Replace("\t", "    ").ToString());
                            }
                        }
                        catch (ThreadAbortException)
                        {
                        }
                        catch (InterruptedException)
                        {
                        }
                        catch (P2CModel.NativeWrappers.OpenFailedException ex)
                        {
                            // Shows the native message and moves on; the source stays counted as
                            // not added.
                            MessageBox.Show(ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        catch (Win32FailNativeException ex)
                        {
                            // Inside the catch ex is never null, so this always sets the flag.
                            this.lastMountWinError = (ex != null);
                            string message = Common.ResourceManager.GetMessage("EvidenceOpenFailed");
                            MessageBox.Show(message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        catch (NotSupportedNativeException)
                        {
                            // Collected so all unsupported sources are reported together in
                            // FinishCreateMountPoint.
                            this.failedMountEvidences.Add(mountSource.source);
                        }
                        catch (BaseNativeException e)
                        {
                            // Wraps the failure in the formatted AddingEvidenceFailed message with
                            // the source and reason, keeping the native exception as the inner
                            // exception.
                            string reason = e.Message;
                            Common.ExplorerManager.OnProcessException(new Exception(
                                string.Format(Common.ResourceManager.GetMessage("Exception.AddingEvidenceFailed"), mountSource.source, reason), e));
                        }
                        catch (System.Exception ex)
                        {
                            Common.ExplorerManager.OnProcessException(ex);
                        }
                    }
                }

                // The check and the posting happen under the same lock as the check in
                // FinishCreateMountPoint; BeginInvoke queues the call on the form's UI thread and
                // returns without waiting.
                lock (synClosed)
                {
                    if (!synClosed.Value)
                        parentForm.BeginInvoke(new ThreadStart(this.FinishCreateMountPoint));
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (System.Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread; the flag is checked again since it may have been set after the
        /// call was posted.
        /// </summary>
        private void FinishCreateMountPoint()
        {
            try
            {
                lock (synClosed)
                {
                    if (synClosed.Value)
                        return;
                }

                parentForm.Enabled = true;
                if (this.lastMountWinError && parentForm is NewEvidenceForm)
                    ((NewEvidenceForm)parentForm).ManualRefresh();
                if (failedMountEvidences.Count != 0)
                {
                    // Two sources "a" and "b" give "\ta\r\n\tb\r\n"; the full list goes only to
                    // the trace log, and the user sees the general FilesNotMounted box.
                    StringBuilder names = new StringBuilder();
                    foreach (string name in failedMountEvidences)
                    {
                        names.Append("\t");
                        names.Append(name);
                        names.Append("\r\n");
                    }
                    string message = String.Format(Common.ResourceManager.GetMessage("Exception.MultipleMountFailed"), names.ToString());
                    Trace.WriteLine(message, "Common");
                    MessageBox.Show(Common.ResourceManager.GetMessage("Exception.FilesNotMounted"), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                // Zero only when every source returned a mount point; on a form shown with
                // ShowDialog, setting DialogResult closes it.
                if (addedEvidenceCount == 0)
                    parentForm.DialogResult = DialogResult.OK;
            }
            catch (System.Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }

        /// <summary>
        /// Pairs a source string with its mount type for one CreateMountPoint call.
        /// </summary>
        private class MountSource
        {
            public string source;
            public MountSourceType mountSourceType;

            public MountSource(string source, int mountType)
                : this(source, (MountSourceType)mountType)
            {
            }

            public MountSource(string source, MountSourceType mountType)
            {
                this.source = source;
                this.mountSourceType = mountType;
            }
        }
    }
}
