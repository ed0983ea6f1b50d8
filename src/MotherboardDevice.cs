/*
 * Passes a WMI management object to the base class, and ToString prints its properties.
 */
using System.Management;

class MotherboardDevice:BaseWin32Entity
{
    public MotherboardDevice(ManagementBaseObject obj) :base(obj)
    {

    }
    public override string ToString()
    {
        return PrintProperties();
    }
}
