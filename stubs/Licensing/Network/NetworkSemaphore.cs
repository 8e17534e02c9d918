// Stand-in for the commercial licensing client library (com.softwarekey.Client), which no registry
// serves: own code, written from its callers in this project.
using System;
using System.IO;
using System.Threading;

namespace com.softwarekey.Client.Licensing.Network
{
    /// <summary>
    /// Network seats as files in a shared folder, one a seat, named name000.net, name001.net, ...:
    /// a seat is taken by holding its file open exclusively.
    /// </summary>
    public class NetworkSemaphore
    {
        private readonly string m_Directory;
        private readonly string m_Name;
        private readonly int m_SeatCount;
        private readonly bool m_RaiseInvalidOnce;
        private readonly Timer m_Monitor;
        private FileStream m_Seat;
        private string m_SeatPath;
        private bool m_InvalidRaised;

        /// <summary>
        /// With monitor set, the held seat is checked every monitorSeconds; with raiseInvalidOnce
        /// set, Invalid is raised once until a seat is opened again.
        /// </summary>
        public NetworkSemaphore(string directory, string name, int seatCount, bool monitor, int monitorSeconds, bool raiseInvalidOnce)
        {
            m_Directory = directory;
            m_Name = name;
            m_SeatCount = seatCount;
            m_RaiseInvalidOnce = raiseInvalidOnce;
            LastError = new LicenseError(0);
            if (monitor)
                m_Monitor = new Timer(CheckSeat, null, monitorSeconds * 1000, monitorSeconds * 1000);
        }

        /// <summary>
        /// Raised when the held seat can no longer be reached.
        /// </summary>
        public event EventHandler Invalid;

        public LicenseError LastError { get; private set; }

        public int SeatsTotal
        {
            get { return m_SeatCount; }
        }

        public int SeatsActive
        {
            get
            {
                int active = 0;
                for (int index = 0; index < m_SeatCount; index++)
                {
                    string path = SeatPath(index);
                    if (path == m_SeatPath || (File.Exists(path) && !CanTake(path)))
                        active++;
                }
                return active;
            }
        }

        /// <summary>
        /// Takes the first free seat, or keeps the one held while it can be reached.
        /// </summary>
        public bool Open()
        {
            lock (this)
            {
                if (m_Seat != null)
                {
                    if (File.Exists(m_SeatPath))
                        return true;
                    Release();
                }
                if (!Directory.Exists(m_Directory))
                {
                    LastError = new LicenseError(LicenseError.ErrorInputNotRead);
                    return false;
                }
                for (int index = 0; index < m_SeatCount; index++)
                {
                    string path = SeatPath(index);
                    try
                    {
                        m_Seat = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                        m_SeatPath = path;
                        m_InvalidRaised = false;
                        LastError = new LicenseError(0);
                        return true;
                    }
                    catch (IOException)
                    {
                        // Held by another user: try the next seat.
                    }
                }
                LastError = new LicenseError(LicenseError.ErrorNoSeatsFree);
                return false;
            }
        }

        public void Close()
        {
            lock (this)
            {
                if (m_Monitor != null)
                    m_Monitor.Dispose();
                Release();
            }
        }

        private string SeatPath(int index)
        {
            return Path.Combine(m_Directory, string.Format("{0}{1:D3}.net", m_Name, index));
        }

        private static bool CanTake(string path)
        {
            try
            {
                new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        private void Release()
        {
            if (m_Seat != null)
                m_Seat.Dispose();
            m_Seat = null;
            m_SeatPath = null;
        }

        private void CheckSeat(object state)
        {
            lock (this)
            {
                if (m_Seat == null || File.Exists(m_SeatPath) || (m_RaiseInvalidOnce && m_InvalidRaised))
                    return;
                m_InvalidRaised = true;
            }
            Invalid?.Invoke(this, EventArgs.Empty);
        }
    }
}
