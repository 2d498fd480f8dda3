/*
 * Decides whether a device counts as online, either by reading its IP address from the Devices
 * table and sending one ICMP echo, or by looking it up in a shared static list of preset
 * responses. Every failure path (database error, missing row, unparsable address, ping exception)
 * yields false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Web.Script.Serialization;

namespace HealthMonitor.Helpers
{
    class PingCheck
    {

        /// <summary>
        /// Shared by all callers; while null, FreeRunRespondReference reports every device as not
        /// responding.
        /// </summary>
        public static List<FreeRunPingObject> _fakePingList;

        /// <summary>
        /// Looks up the device's IP address in the database and pings it.
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public static bool IsOnline(string deviceName)
        {
            IPAddress address;
            byte[] buffer = new byte[64];
            PingReply reply;
            // Stays empty when no row matches, so TryParse below fails and the method returns
            // false.
            string devIp = "";

            try
            {
                using (DBUtil db = new DBUtil())
                {
                    db.Establish_DB_Connection();
                    string qry = "SELECT IPAddress FROM Devices WHERE DeviceName=@device";
                    db.Establish_DB_Command(qry);
                    db.CmdToExecute.Parameters.AddWithValue("@device", deviceName);
                    using (DataTable dt = db.Get_DataTable())
                    {
                        if(dt.Rows.Count > 0)
                        {
                            // Only the first row is used if several rows share the device name.
                            devIp = dt.Rows[0][0].ToString();
                        }
                    }
                }
            }
            catch
            {
                // --- Return false b/c of SQL Error ---
                return false;
            }


            if (IPAddress.TryParse(devIp, out address))
            {
                if (devIp.StartsWith("0"))
                    return true;

                using (Ping p = new Ping())
                {
                    try
                    {
                        // Waits at most 500 ms; a timeout or unreachable host gives a non-Success
                        // status and falls through to false.
                        reply = p.Send(address, 500, buffer);
                        if (reply.Status == IPStatus.Success)
                            return true;
                    }
                    catch
                    {
                        // --- Return false b/c of ping error ---
                        return false;
                    }
                }
            }
            else
            {
                // --- Return false b/c of invalid IP address ---
                return false;
            }

            // --- If I make it here then return false ---
            return false;
        }


        public static bool FreeRunRespondReference(string device)
        {

            if (_fakePingList == null)
            {
                return false;
            }
            else
            {

                List<FreeRunPingObject> matches = _fakePingList.Where(fp => fp.DeviceName == device).ToList();

                // Only the first entry for the device decides; a later duplicate with Respond true
                // is ignored.
                if (matches.Count > 0 && matches[0].Respond == true)
                {
                    return true;
                    
                }

            }


            return false;



        }


    }
}
