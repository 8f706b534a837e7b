namespace ServerContext.ServerObjects
{
    public class FAServerBase
    {

        /// <summary>
        /// objectClassName is the runtime type name, so each subclass reports its own class, for
        /// example "FAFont".
        /// </summary>
        public FAServerBase()
        {
            objectClassName = GetType().Name;
            gid = string.Empty;
            id = string.Empty;
        }

        // All the members are named starting with a lower case letter
        // because their Serializbale name must match the C++ name and
        // also be usable as Swift names using @objc(name).

        public string objectClassName { get; set; }

        /// <summary>
        /// objectGID and gid are the same value under two names; setting either changes both.
        /// </summary>
        public string objectGID
        {
            get { return gid; }
            set { this.gid = value; }
        }

        public string gid { get; set; }
        public string id { get; set; }
    }

}
