/*
 * Passes a WMI management object to the base class and adds nothing.
 */
using System.Management;

class DiskDrive:BaseWin32Entity
{
    public DiskDrive(ManagementBaseObject obj) :base(obj)
    {
        
    }
}
