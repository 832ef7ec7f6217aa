using System;
using System.ComponentModel.Design.Serialization;
using System.Web.UI;
using System.Reflection;
using System.Web;
using System.ComponentModel.Design;

namespace SAP.Connector.Design
{
    abstract class DesignTimeConnection : Connection
    {
        public abstract InstanceDescriptor GetInstanceDescriptor();
        public abstract string Name { get; }
        /// <summary>
        /// Nothing is opened at design time, so there is nothing to release.
        /// </summary>
        protected override void CloseResources()
        {
        }
    }
    class DestinationDesignTimeConnection : DesignTimeConnection
    {
        public IDestination Destination;
        public DestinationDesignTimeConnection(IDestination dest)
        {
            Destination = dest;
            // Subscribing lets the wrapper drop its reference when the destination component is
            // removed; Name and GetInstanceDescriptor then report "<removed>" and null.
            dest.Disposed += new EventHandler(DestinationDesignTimeConnection_Disposed);
        }
        public override string ConnectionString
        {
            get { return (Destination == null) ? null : Destination.ConnectionString; }
            set
            {
                //We can't change it
            }
        }
        public override InstanceDescriptor GetInstanceDescriptor()
        {
            if (Destination == null) return null;
            // Selects the GetConnection overload that takes an IDestination; the login variant
            // uses the overload that takes a Page.
            MethodInfo method = typeof(Connection).GetMethod("GetConnection", new Type[] { typeof(IDestination) });
            object[] args = new object[] { Destination };
            return new InstanceDescriptor(method, args);
        }
        public override string Name
        {
            // Uses the component's site name, which is the name the converter decorates for
            // display.
            get { return (Destination == null) ? "<removed>" : Destination.Site.Name; }
        }

        void DestinationDesignTimeConnection_Disposed(object sender, EventArgs e)
        {
            Destination = null;
            ((IDestination)sender).Disposed -= new EventHandler(DestinationDesignTimeConnection_Disposed);
        }
    }
    class LoginPageDesignTimeConnection : DesignTimeConnection
    {
        public Page Page;
        public LoginPageDesignTimeConnection(Page page)
        {
            Page = page;
        }
        public override string ConnectionString
        {
            get { return "Unknown at desin time."; }
            set {}
        }
        public override InstanceDescriptor GetInstanceDescriptor()
        {
            MethodInfo method = typeof(Connection).GetMethod("GetConnection", new Type[] { typeof(Page) });
            object[] args = new object[] { Page };
            return new InstanceDescriptor(method, args);
        }
        /// <summary>
        /// ConnectionConverter.ConvertFrom also checks this name to map the displayed text back to
        /// the login option.
        /// </summary>
        public static readonly string FixedName = "Login Form";
        public override string Name
        {
            get { return FixedName; }
        }
    }
}
