/*
 * Drives the connector's design-time support outside an IDE. One test hosts a TestProxy and a
 * Destination on a DesignSurface rooted at a Page. It asks the type converter of the proxy's
 * Connection property for its standard values, turns their display names back into connections,
 * and turns those into InstanceDescriptors that call Connection.GetConnection with the destination
 * or the root page. The other test converts structures to InstanceDescriptors and invokes them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using SAP.Connector;
using Xunit;

namespace SAP.Connector.Tests
{
    public class DesignTests
    {
        public DesignTests()
        {
            // As an application does at its start: under Mono a Page replaces the configuration
            // system, after which the configuration file is no longer read.
            Assert.NotNull(Config.Instance);
        }

        /// <summary>
        /// The root designer the IDE would bring: no view, it only lets the page be designed.
        /// </summary>
        public class RootDesigner : ComponentDesigner, IRootDesigner
        {
            ViewTechnology[] IRootDesigner.SupportedTechnologies { get { return new ViewTechnology[] { ViewTechnology.Default }; } }
            object IRootDesigner.GetView(ViewTechnology technology) { return null; }
        }

        /// <summary>
        /// DesignSurface needs an IRootDesigner for its root component; this attribute supplies
        /// RootDesigner for the page.
        /// </summary>
        [Designer(typeof(RootDesigner), typeof(IRootDesigner))]
        public class DesignedPage : Page
        {
        }

        /// <summary>
        /// A minimal ITypeDescriptorContext that hands the converter the proxy and the property.
        /// Container and GetService go through the site the designer host gave the proxy, so they
        /// reach the surface's container and services. Change notifications are accepted and
        /// ignored.
        /// </summary>
        class Context : ITypeDescriptorContext
        {
            private readonly IComponent instance;
            private readonly PropertyDescriptor property;
            public Context(IComponent instance, PropertyDescriptor property) { this.instance = instance; this.property = property; }
            public IContainer Container { get { return instance.Site.Container; } }
            public object Instance { get { return instance; } }
            public PropertyDescriptor PropertyDescriptor { get { return property; } }
            public bool OnComponentChanging() { return true; }
            public void OnComponentChanged() { }
            public object GetService(Type serviceType) { return instance.Site.GetService(serviceType); }
        }

        [Fact]
        public void ProxyOnAPageShowsItsOwnPropertiesAndOffersDestinations()
        {
            DesignSurface surface = new DesignSurface(typeof(DesignedPage));
            IDesignerHost host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
            TestProxy proxy = (TestProxy)host.CreateComponent(typeof(TestProxy), "proxy1");
            Destination dest = (Destination)host.CreateComponent(typeof(Destination), "dest1");

            // Connection and CallbackServer are shown on the proxy, while Url and Timeout are not.
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(proxy);
            Assert.NotNull(props["Connection"]);
            Assert.NotNull(props["CallbackServer"]);
            Assert.Null(props["Url"]);
            Assert.Null(props["Timeout"]);

            PropertyDescriptor property = props["Connection"];
            TypeConverter converter = property.Converter;
            Context context = new Context(proxy, property);
            System.Collections.Generic.List<string> shown = new System.Collections.Generic.List<string>();
            // Each standard value is turned into its display text; an entry for the destination
            // component and one for the login form must be among them.
            foreach (object value in converter.GetStandardValues(context))
                shown.Add(converter.ConvertToString(context, value));
            Assert.Contains("...from dest1", shown);
            Assert.Contains("...from Login Form", shown);

            // Choosing the dest1 entry yields code that calls GetConnection(IDestination) with
            // that very Destination component.
            object chosen = converter.ConvertFrom(context, CultureInfo.InvariantCulture, "...from dest1");
            InstanceDescriptor code = (InstanceDescriptor)converter.ConvertTo(context, CultureInfo.InvariantCulture, chosen, typeof(InstanceDescriptor));
            Assert.Equal(typeof(Connection).GetMethod("GetConnection", new Type[] { typeof(IDestination) }), code.MemberInfo);
            Assert.Same(dest, code.Arguments.Cast<object>().Single());

            // Choosing the login form yields code that calls GetConnection(Page) with the designed
            // page, the host's root component.
            object login = converter.ConvertFrom(context, CultureInfo.InvariantCulture, "...from Login Form");
            code = (InstanceDescriptor)converter.ConvertTo(context, CultureInfo.InvariantCulture, login, typeof(InstanceDescriptor));
            Assert.Equal(typeof(Connection).GetMethod("GetConnection", new Type[] { typeof(Page) }), code.MemberInfo);
            Assert.Same(host.RootComponent, code.Arguments.Cast<object>().Single());

            // A connection built from dest1 shows the component's name. Once the component is
            // destroyed, the same connection shows <removed>.
            Connection designTime = Connection.GetConnection(dest);
            Assert.Equal("...from dest1", converter.ConvertToString(context, designTime));
            host.DestroyComponent(dest);
            Assert.Equal("...from <removed>", converter.ConvertToString(context, designTime));
        }

        [Fact]
        public void StructureConvertsToItsConstructor()
        {
            // Both constructor arguments come back in the copy, so the descriptor is complete, and
            // invoking it rebuilds an equal structure.
            RFCINNER inner = new RFCINNER("AB", 42);
            TypeConverter converter = TypeDescriptor.GetConverter(inner);
            Assert.True(converter.CanConvertTo(typeof(InstanceDescriptor)));
            InstanceDescriptor code = (InstanceDescriptor)converter.ConvertTo(inner, typeof(InstanceDescriptor));
            Assert.True(code.IsComplete);
            RFCINNER copy = (RFCINNER)code.Invoke();
            Assert.Equal("AB", copy.Code);
            Assert.Equal(42, copy.Amount);

            // For a default RFCTEST the descriptor is not complete, yet invoking it still yields
            // an RFCTEST.
            code = (InstanceDescriptor)converter.ConvertTo(new RFCTEST(), typeof(InstanceDescriptor));
            Assert.False(code.IsComplete);
            Assert.IsType<RFCTEST>(code.Invoke());
        }
    }
}
