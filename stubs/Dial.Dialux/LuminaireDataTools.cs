// Stand-in for DIALux's COM automation library Dial.Dialux.LuminaireDataTools: the ULD creator that makes
// a product from a ULD or photometry file and hands it to the running DIALux. DIALux is not here, so what
// it is sent is kept in DialuxHost's lists, and SaveULD writes the product to the named file.
using System;
using System.Collections.Generic;
using System.IO;
using Dial.Dialux.UnifiedLuminaireData;

namespace Dial.Dialux.LuminaireDataTools
{
    public class ULDCreator
    {
        public object Product { get; set; }

        /// <summary>A product from a ULD file or a photometry file (EULUMDAT, IES).</summary>
        public object CreateFromFile(string fileName)
        {
            object content = File.ReadAllBytes(fileName);
            return CreateFromSafearray(ref content);
        }

        /// <summary>A product from the bytes of a ULD file or a photometry file (EULUMDAT, IES).</summary>
        public object CreateFromSafearray(ref object content)
        {
            byte[] bytes = (byte[])content;
            Product = ProductClass.FromUld(bytes) ?? ProductClass.FromPhotometry(bytes);
            return Product;
        }

        public void SaveULD(string fileName)
        {
            File.WriteAllBytes(fileName, (byte[])((IProductDisp6)Product).SaveSafeArray());
        }

        public void SendToProject()
        {
            lock (DialuxHost.Project) DialuxHost.Project.Add(CheckedProduct());
        }

        public void SendToUserDatabase()
        {
            lock (DialuxHost.UserDatabase) DialuxHost.UserDatabase.Add(CheckedProduct());
        }

        public void SaveToDatabase(string manufacturer, int databaseId, int groupId)
        {
            lock (DialuxHost.Databases) DialuxHost.Databases.Add(new KeyValuePair<string, UnifiedLuminaireData.Product>(manufacturer, CheckedProduct()));
        }

        private UnifiedLuminaireData.Product CheckedProduct()
        {
            UnifiedLuminaireData.Product product = Product as UnifiedLuminaireData.Product;
            if (product == null) throw new InvalidOperationException("No product to send.");
            return product;
        }
    }

    public class ULDCreatorClass : ULDCreator
    {
    }
}

namespace Dial.Dialux
{
    using Dial.Dialux.UnifiedLuminaireData;

    /// <summary>What the DIALux host has been sent: the products placed in the project, in the user database and in manufacturer databases.</summary>
    public static class DialuxHost
    {
        public static readonly List<Product> Project = new List<Product>();
        public static readonly List<Product> UserDatabase = new List<Product>();
        public static readonly List<KeyValuePair<string, Product>> Databases = new List<KeyValuePair<string, Product>>();
    }
}
