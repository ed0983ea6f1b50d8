/*
 * Passes a WMI management object to the base class, adding nothing else.
 */
using System.Management;

class PnPEntity:BaseWin32Entity
{
    public PnPEntity(ManagementBaseObject obj) : base(obj)
    {
        
    }

    
}
