using System.Management;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;

/// <summary>
/// A WMI object's common string properties. Those the object lacks stay null.
/// </summary>
class BaseWin32Entity
{
    public string Caption { get; set; }
    public string Description { get; set; }
    public string Manufacturer { get; set; }
    public string Model { get; set; }
    public string Name { get; set; }
    public string SerialNumber { get; set; }

    public BaseWin32Entity(ManagementBaseObject obj)
    {
        foreach (PropertyData data in obj.Properties)
        {
            PropertyInfo property = typeof(BaseWin32Entity).GetProperty(data.Name);
            if (null != property && data.Value is string)
            {
                property.SetValue(this, data.Value);
            }
        }
    }

    protected static string ToJSON(object value)
    {
        return new JavaScriptSerializer().Serialize(value);
    }

    /// <summary>
    /// One "Name: value" line per public property that is not null, a subclass's own included.
    /// </summary>
    public string PrintProperties()
    {
        StringBuilder sb = new StringBuilder();
        foreach (PropertyInfo property in GetType().GetProperties())
        {
            object value = property.GetValue(this);
            if (null != value)
            {
                sb.AppendLine(property.Name + ": " + value);
            }
        }
        return sb.ToString();
    }
}
