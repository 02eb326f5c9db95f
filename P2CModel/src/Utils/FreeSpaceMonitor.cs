/*
 * Polls the free space of registered drive letters on a timer and raises LowDiskSpace once per
 * drive when its free space drops below a threshold. The timer handler and the add and remove
 * methods share monitoringDrives under syncObj. detectedDrives remembers which drives were already
 * reported, so a drive is announced again only after its free space has recovered above the limit.
 * Errors go to Model.MainModel.OnProcessException instead of escaping the timer callback.
 */
using System;
using System.Timers;
using System.IO;
using System.Runtime.CompilerServices;
using P2CModel.Model;
using System.Collections.Generic;

namespace P2CModel.Utils
{
    public class FreeSpaceMonitor
    {
        Timer updateTimer = new Timer();
        List<char> detectedDrives = new List<char>();
        List<char> monitoringDrives = new List<char>();

        private object syncObj = new object();

        LowDiskSpaceDelegate lowDiskSpace;
        long minFreeSpaceMb;

        public event LowDiskSpaceDelegate LowDiskSpace
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                lowDiskSpace += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                lowDiskSpace -= value;
            }
        }

        /// <summary>
        /// Defaults to a 50 MB threshold checked every 5000 ms.
        /// </summary>
        public FreeSpaceMonitor()
            : this(50, 5000)
        {
        }

        public FreeSpaceMonitor(long minFreeSpaceMb, double updateInterval)
        {
            this.minFreeSpaceMb = minFreeSpaceMb;
            updateTimer.Interval = updateInterval;
            updateTimer.Elapsed += new ElapsedEventHandler(updateTimer_Elapsed);
            // Polling starts at once, before any drive is added; a tick with an empty drive list
            // checks nothing.
            updateTimer.Start();
        }

        public void AddMonitoringDrive(char driveLetter)
        {
            // Letters are stored upper-case, so 'c' and 'C' refer to the same entry, and a
            // repeated add is ignored.
            driveLetter = char.ToUpper(driveLetter);
            lock (syncObj)
            {
                if (monitoringDrives.Contains(driveLetter))
                {
                    return;
                }
                monitoringDrives.Add(driveLetter);
            }
        }

        public void RemoveMonitoringDrive(char driveLetter)
        {
            driveLetter = char.ToUpper(driveLetter);
            lock (syncObj)
            {
                monitoringDrives.Remove(driveLetter);
            }
        }

        private void updateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The timer is stopped while the drives are checked and is restarted in finally,
                // even after an exception.
                updateTimer.Stop();

                lock (this.syncObj)
                {
                    foreach (char driveLetter in monitoringDrives)
                    {
                        // A drive that is not ready or is missing throws when it is read. The
                        // exception is reported, and the remaining drives are still checked.
                        try
                        {
                            DriveInfo driveInfo = new DriveInfo(driveLetter.ToString());
                            // Only removable and fixed drives are checked; all other drive types
                            // are skipped.
                            if (driveInfo.DriveType == DriveType.Removable || driveInfo.DriveType == DriveType.Fixed)
                            {
                                // The threshold uses decimal megabytes, so the default of 50 gives
                                // 50,000,000 bytes.
                                if (driveInfo.AvailableFreeSpace < minFreeSpaceMb * 1000 * 1000)
                                {
                                    // With no subscriber the drive is not recorded, so it is
                                    // reported on a later tick once a handler is attached.
                                    if (lowDiskSpace != null && !detectedDrives.Contains(driveLetter))
                                    {
                                        detectedDrives.Add(driveLetter);
                                        lowDiskSpace(driveLetter);
                                    }
                                }
                                else if (detectedDrives.Contains(driveLetter))
                                {
                                    // Clearing the record lets the drive be reported again if its
                                    // free space later falls below the limit.
                                    detectedDrives.Remove(driveLetter);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Model.Model.MainModel.OnProcessException(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Model.Model.MainModel.OnProcessException(ex);
            }
            finally
            {
                updateTimer.Start();
            }
        }

        public delegate void LowDiskSpaceDelegate(char letter);

        public long MinFreeSpaceMb
        {
            get { return minFreeSpaceMb; }
        }
    }
}
