/*
 * Keeps one shared power meter session through the TLPM interop class. ScanDevice asks a temporary
 * TLPM for the resource count and remembers the name of resource 0. OpenDevice opens a session on
 * that name, first disposing any earlier session. ReadPower measures through the session and
 * returns the value multiplied by 1000. ScanDevice must succeed before OpenDevice so that the name
 * is set; CloseDevice disposes the session.
 */
using System;
using System.Text;
using Thorlabs.TLPM_32.Interop;

namespace DeviceManagerment
{
    public class THORLABS_PM100D
    {
        private static THORLABS_PM100D _instance;

        private TLPM tlpm;

        /// <summary>
        /// Empty until a scan finds at least one device. Only resource 0 is recorded, so with
        /// several meters the first one found is used.
        /// </summary>
        private String firstPowermeterFound = "";

        public THORLABS_PM100D()
        {
            
        }

        public static THORLABS_PM100D getInstance()
        {
            if (_instance == null)
            {
                _instance = new THORLABS_PM100D();
            }
            return _instance;
        }

        /// <summary>
        /// 扫描功率计
        /// </summary>
        /// <returns></returns>
        public bool ScanDevice()
        {
            try
            {
                System.Runtime.InteropServices.HandleRef handle;
                // A default HandleRef carries a zero handle, so the TLPM built from it serves only
                // for resource lookup here.
                handle = new System.Runtime.InteropServices.HandleRef();

                TLPM resourceManager = new TLPM(handle.Handle);
                UInt32 deviceCount = 0;
                resourceManager.findRsrc(out deviceCount);

                if (deviceCount > 0)
                {
                    StringBuilder resourceNameBuilder = new StringBuilder(1024);
                    resourceManager.getRsrcName(0, resourceNameBuilder);

                    StringBuilder modelNameBuilder = new StringBuilder(1024);
                    StringBuilder serialNumberBuilder = new StringBuilder(1024);
                    StringBuilder manufacturerBuilder = new StringBuilder(1024);

                    Boolean deviceAvailable = false;
                    resourceManager.getRsrcInfo(0, modelNameBuilder, serialNumberBuilder, manufacturerBuilder, out deviceAvailable);
                    firstPowermeterFound = resourceNameBuilder.ToString();
                }

                // The lookup instance is disposed on both branches; only the device count decides
                // the result.
                if (deviceCount == 0)
                {
                    resourceManager.Dispose();
                    return false;
                }
                else
                {
                    resourceManager.Dispose();
                    return true;
                }
            }
            catch (System.BadImageFormatException im)
            {
                return false;
            }
            catch (System.NullReferenceException nu)
            {
                return false;
            }
            catch (System.Runtime.InteropServices.ExternalException ee)
            {
                return false;
            }
        }

        /// <summary>
        /// Safe to call repeatedly: it does nothing once the session is null.
        /// </summary>
        public void CloseDevice()
        {
            if (tlpm != null)
            {
                tlpm.Dispose();
                tlpm = null;
            }
        }

        public Boolean OpenDevice()
        {
            try
            {
                // Any earlier session is disposed first, so reopening does not leave two sessions
                // on the device.
                if (tlpm != null)
                {
                    tlpm.Dispose();
                    tlpm = null;
                }
                tlpm = new TLPM(firstPowermeterFound, false, false);
                return true;
            }
            catch (System.BadImageFormatException im)
            {
                return false;
            }
            catch (System.NullReferenceException nu)
            {
                return false;
            }
            catch (System.Runtime.InteropServices.ExternalException ee)
            {
                return false;
            }
        }

        /// <summary>
        /// If measPower throws, or tlpm is null because OpenDevice has not succeeded, power stays
        /// 0.0 and 0 is returned. Example: a measured 0.0025 returns 2.5.
        /// </summary>
        public double ReadPower()
        {
            double power = 0.0;
            try
            {
                tlpm.measPower(out power);
            }
            catch (Exception ex)
            {
            }
            return power * 1000;
        }
    }
}
