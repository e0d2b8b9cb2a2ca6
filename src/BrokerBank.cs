/*
 * Holds the three brokers that the contact factories reach through this shared object. Each broker
 * stays null until its Initialize method runs, so a factory that uses a broker before that gets
 * null from its property.
 */
namespace HamsterSyncDll
{
    public class BrokerBank
    {
        private GoogleBroker _goBroker;
        private OutlookBroker _ouBroker;
        private WabBroker _waBroker;

        public GoogleBroker GoBroker
        {
            get { return _goBroker; }
        }

        public OutlookBroker OuBroker
        {
            get { return _ouBroker; }
        }

        public WabBroker WaBroker
        {
            get { return _waBroker; }
        }

        /// <summary>
        /// Returns false when the GoogleBroker constructor throws, and that includes a failed first
        /// fetch of contacts and groups. The field then keeps whatever value it had before.
        /// </summary>
        public bool InitializeGoogleBroker(string username, string password)
        {
            try
            {
                _goBroker = new GoogleBroker("HamsterSync2", username, password);
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("Could not initialize Google");
                return false;
            }
                
            return true;
        }

        public void InitializeOutlookBroker()
        {
            _ouBroker = new OutlookBroker();
        }

        public void InitializeWabBroker()
        {
            _waBroker = new WabBroker();
        }
    }
}
