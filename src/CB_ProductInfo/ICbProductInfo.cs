using System.Collections.Generic;

namespace CB_ProductInfo
{
    /// <summary>
    /// Product information that an installed connector gives to the installer: its id, names,
    /// version, host categories and the files it brings.
    /// </summary>
    public interface ICbProductInfo
    {
        IDictionary<string, string[]> ProductInfos(IDictionary<string, string[]> parameters);
    }
}
