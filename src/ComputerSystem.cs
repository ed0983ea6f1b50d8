/*
 * Wraps a WMI management object through the base class and keeps its OEMStringArray value, when
 * present, as lowercased JSON text.
 */
using System;
using System.Management;


class ComputerSystem:BaseWin32Entity
{

    public string OEMStringArray { get; set; }

    #region constructor
    public ComputerSystem( ManagementBaseObject obj):base(obj) {
        object obs = obj["OEMStringArray"];
        // A missing value leaves OEMStringArray null.
        if (null != obs)
        {
            OEMStringArray = ToJSON(obs).ToLower();
        }
    }
    #endregion
    public override string ToString()
    {
        return PrintProperties();
    }
}
