/*
 * Checks that fromBase decodes base64 of UTF-8 JSON into CCustomerData with non-ASCII text intact,
 * and that it gives null for text that is not base64 or not JSON.
 */
using System;
using System.Text;
using WinPlayWPF;
using Xunit;

public class CCustomerDataTests
{
    private static string Base64(string text)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    [Fact]
    public void FromBaseDecodesCustomerDataAndRefusesOtherText()
    {
        CCustomerData customer = CCustomerData.fromBase(Base64(
            "{\"AppName\":\"Player é\",\"ProducerCompany\":\"Studio\",\"ContentPermissions\":3,\"Ext\":\"mp7\",\"HideHelp\":true,\"IsMigrated\":true,\"TokenService\":\"cp.test/x\"}"));

        Assert.Equal("Player é", customer.AppName);
        Assert.Equal("Studio", customer.ProducerCompany);
        Assert.Equal(3, customer.ContentPermissions);
        Assert.Equal("mp7", customer.Ext);
        Assert.True(customer.HideHelp);
        Assert.True(customer.IsMigrated);
        // AllowAd is absent from the JSON, so it keeps the default false.
        Assert.False(customer.AllowAd);
        Assert.Equal("cp.test/x", customer.TokenService);

        // "!" and spaces are not base64 characters, so decoding throws and fromBase gives null.
        Assert.Null(CCustomerData.fromBase("not base64 at all!"));
        // This is valid base64, but its content is not JSON, so deserializing throws and null
        // comes back.
        Assert.Null(CCustomerData.fromBase(Base64("<html>not json</html>")));
    }
}
