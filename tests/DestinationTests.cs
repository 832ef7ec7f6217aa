/*
 * Checks that a CombinedDestination can be switched to the Destination type through its type
 * descriptor. It then shows that type's properties in a fixed order after DestinationType. Both
 * the chosen type and the values set through the descriptors must survive a BinaryFormatter round
 * trip.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using SAP.Connector;
using Xunit;

namespace SAP.Connector.Tests
{
    public class DestinationTests
    {
        [Fact]
        public void CombinedDestinationSwitchesTypeAndSurvivesSerialization()
        {
            CombinedDestination combined = new CombinedDestination();
            PropertyDescriptor typeProp = TypeDescriptor.GetProperties(combined)["DestinationType"];
            Assert.Contains(typeof(Destination), new System.Collections.ArrayList(typeProp.Converter.GetStandardValues()).ToArray());
            // The type is chosen by name through the property's converter, so the string
            // "Destination" must map to the type offered among the standard values above.
            typeProp.SetValue(combined, typeProp.Converter.ConvertFromString("Destination"));

            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(combined);
            Assert.Equal("DestinationType", props[0].Name);
            Assert.True(props.IndexOf(props["AppServerHost"]) < props.IndexOf(props["Client"]));
            Assert.True(props.IndexOf(props["Client"]) < props.IndexOf(props["Internal"]));
            // Each property belongs to the object GetPropertyOwner returns, not necessarily to
            // combined itself, so each value is set on that owner.
            props["AppServerHost"].SetValue(((ICustomTypeDescriptor)combined).GetPropertyOwner(props["AppServerHost"]), "qahost");
            props["Client"].SetValue(((ICustomTypeDescriptor)combined).GetPropertyOwner(props["Client"]), (short)300);

            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, combined);
            stream.Position = 0;
            CombinedDestination copy = (CombinedDestination)new BinaryFormatter().Deserialize(stream);

            Assert.Equal(typeof(Destination), copy.DestinationType);
            // SYSNR was never set, so the default 00 appears beside the two values set above.
            Assert.Equal("ASHOST=qahost SYSNR=00 CLIENT=300", copy.Internal.ConnectionString);
        }
    }
}
