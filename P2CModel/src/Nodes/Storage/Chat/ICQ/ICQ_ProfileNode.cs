/*
 * Represents a chat profile storage node whose property display depends on storageType. Gender
 * codes are turned into localized text for both the owner and the contact gender properties. For
 * storage types starting with "chat/miranda", owner properties are regrouped into per-network
 * categories (ICQ, AIM, MSN, IRC, Jabber), and the grid uses a column list that adds an email
 * column. Other types keep the incoming categories and the shorter list. The
 * ContactMessagesCounter stream is taken out of normal processing and stored as the node's message
 * count.
 */
using System;
using System.Collections.Generic;
using P2CModel.NodesLogic;
using P2CModel.NativeWrappers;
using System.Runtime.InteropServices;

namespace P2CModel.Nodes.Storage.Chat.ICQ
{
    [NodeType("CHAT")]
    [NodeType("ContainsNoBinaryData")]
    public class ICQ_ProfileNode : CounterLogic.CounterStorageNode,IGridNode
    {
        #region ------------------------ Constants -------------------------
        /// <summary>
        /// Localized gender texts that CreatePropertySpec uses to replace the numeric gender code.
        /// </summary>
        private static string strUnknownGender = resourceManager.GetHeader("Properties.Skype.contact_gender.unknown");
        private static string strMale = resourceManager.GetHeader("Properties.Skype.contact_gender.male");
        private static string strFemale = resourceManager.GetHeader("Properties.Skype.contact_gender.female");

        private static Dictionary<string, string> categoriesMap = new Dictionary<string, string>();

        internal static string ICQCategory = resourceManager.GetHeader("Properties.ICQ.icq_properties");
        internal static string AIMCategory = resourceManager.GetHeader("Properties.ICQ.aim_properties");
        internal static string MSNCategory = resourceManager.GetHeader("Properties.ICQ.msn_properties");
        internal static string IRCCategory = resourceManager.GetHeader("Properties.ICQ.irc_properties");
        internal static string JABBERCategory = resourceManager.GetHeader("Properties.ICQ.jabber_properties");

        /// <summary>
        /// Property names whose headers form the grid columns. The Ex variant adds ContactEmail and
        /// is used only for chat/miranda storage.
        /// </summary>
        private static string[] propertiesNames = new string[] { "ContactNickName", "ContactUIN", "ContactMessagesCounter", "ContactFirstName", "ContactLastName", "ContactAge", "ContactGender" };
        private static string[] propertiesNamesEx = new string[] { "ContactNickName", "ContactUIN", "ContactMessagesCounter", "ContactFirstName", "ContactLastName", "ContactAge", "ContactGender", "ContactEmail" };

        /// <summary>
        /// Header lists built once by the static constructor, in the same order as the name arrays
        /// above.
        /// </summary>
        private static List<string> propertiesColumnsNames = new List<string>();
        private static List<string> propertiesColumnsNamesEx = new List<string>();
        #endregion
        #region -------------------- Created in chat --------------------

        /// <summary>
        /// Builds each header by prefixing the property name with "Properties.ICQ.", so ContactUIN
        /// reads key Properties.ICQ.ContactUIN, and column order follows array order. The map
        /// entries send each network's owner properties to that network's category. Add throws on
        /// duplicate keys, so each name is listed once.
        /// </summary>
        static ICQ_ProfileNode()
        {
            #region ---------------- Properties columns names and categories -------------------

            foreach (string propertyName in propertiesNames)
            {
                propertiesColumnsNames.Add(resourceManager.GetHeader("Properties.ICQ." + propertyName));
            }

            foreach (string propertyName in propertiesNamesEx)
            {
                propertiesColumnsNamesEx.Add(resourceManager.GetHeader("Properties.ICQ." + propertyName));
            }

            categoriesMap.Add("owner_icq_age", ICQCategory);
            categoriesMap.Add("owner_icq_city", ICQCategory);
            categoriesMap.Add("owner_icq_email", ICQCategory);
            categoriesMap.Add("owner_icq_external_ip", ICQCategory);
            categoriesMap.Add("owner_icq_first_name", ICQCategory);
            categoriesMap.Add("owner_icq_gender", ICQCategory);
            categoriesMap.Add("owner_icq_internal_ip", ICQCategory);
            categoriesMap.Add("owner_icq_language1", ICQCategory);
            categoriesMap.Add("owner_icq_language2", ICQCategory);
            categoriesMap.Add("owner_icq_language3", ICQCategory);
            categoriesMap.Add("owner_icq_last_name", ICQCategory);
            categoriesMap.Add("owner_icq_nick", ICQCategory);
            categoriesMap.Add("owner_icq_register_time", ICQCategory);
            categoriesMap.Add("owner_icq_uin", ICQCategory);
            categoriesMap.Add("owner_icq_birth_day", ICQCategory);
            categoriesMap.Add("owner_icq_birth_month", ICQCategory);
            categoriesMap.Add("owner_icq_birth_year", ICQCategory);

            categoriesMap.Add("owner_aim_uin", AIMCategory);
            categoriesMap.Add("owner_aim_nick", AIMCategory);
            categoriesMap.Add("owner_aim_first_name", AIMCategory);
            categoriesMap.Add("owner_aim_last_name", AIMCategory);

            categoriesMap.Add("owner_msn_nick", MSNCategory);
            categoriesMap.Add("owner_msn_first_name", MSNCategory);
            categoriesMap.Add("owner_msn_last_name", MSNCategory);

            categoriesMap.Add("owner_irc_nick", IRCCategory);
            categoriesMap.Add("owner_irc_first_name", IRCCategory);
            categoriesMap.Add("owner_irc_last_name", IRCCategory);

            categoriesMap.Add("owner_jabber_uin", JABBERCategory);
            categoriesMap.Add("owner_jabber_nick", JABBERCategory);
            categoriesMap.Add("owner_jabber_first_name", JABBERCategory);
            categoriesMap.Add("owner_jabber_last_name", JABBERCategory);
            #endregion
        }
        #endregion
        #region ---------------------- In chat ------------------------

        public ICQ_ProfileNode(INode parent, StorageWrapper storage)
            : base(parent, storage)
        {
        }

        /// <summary>
        /// Profile nodes are excluded from indexing.
        /// </summary>
        public override bool CanBeIndexed
        {
            get { return false; }
        }

        public override string IconName
        {
            get { return "chat_profile"; }
        }

        internal override string PropertyResourcePrefics
        {
            get { return "Properties.ICQ."; }
        }

        /// <summary>
        /// Gender codes map as 1 to female, 2 to male, and any other value, such as 0, to unknown.
        /// val must be a boxed int here, or the cast throws. Category remapping through
        /// categoriesMap applies only to chat/miranda storage, and the converted value is used in
        /// both branches.
        /// </summary>
        protected override UtilsLib.PropertyUtils.PropertySpec CreatePropertySpec(string propertyName, string category, object val)
        {
            object value = val;
            string propertyCategory = category;
            if (propertyName == "owner_icq_gender" || propertyName == "ContactGender")
            {
                int genderValue = (int)val;
                if (genderValue == 1)
                {
                    value = strFemale;
                }
                else if (genderValue == 2)
                {
                    value = strMale;
                }
                else
                {
                    value = strUnknownGender;
                }
            }

            if (storageType.StartsWith("chat/miranda"))
            {
                // A name not in the map keeps the category passed in.
                if (!categoriesMap.TryGetValue(propertyName, out propertyCategory))
                {
                    // TryGetValue sets the out variable to null on a miss, so the incoming
                    // category is restored.
                    propertyCategory = category;
                }
                return base.CreatePropertySpec(propertyName, propertyCategory, value);
            }

            return base.CreatePropertySpec(propertyName, category, value);
        }

        /// <summary>
        /// The message counter stream is consumed here and not passed to the base class; its value
        /// must be a boxed int.
        /// </summary>
        protected override void ProcessStream(IStreamValue stream)
        {
            if (stream.Name == "ContactMessagesCounter")
            {
                messageCount = (int)stream.Value;
                return;
            }

            base.ProcessStream(stream);
        }

        #region ------------------- IGridNode Members -------------------
        public ISortingValueCreator SortingValueCreator
        {
            get { return null; }
        }

        /// <summary>
        /// Chat/miranda storage gets eight columns ending with the email column; other storage
        /// types get the seven-column list.
        /// </summary>
        public IEnumerable<string> PropertiesColumnsNames
        {
            get
            {
                if (storageType.StartsWith("chat/miranda"))
                {
                    return propertiesColumnsNamesEx;
                }
                else
                {
                    return propertiesColumnsNames;
                }
            }
        }
        #endregion

        #region ICQ_ProfileNodeGenerator
        public class ICQ_ProfileNodeGenerator : IStorageNodeGenerator
        {
            #region IStorageNodeGenerator Members

            public StorageNode CreateNode(INode parent, StorageWrapper storage)
            {
                // Each call creates a new node for the given parent and storage.
                return new ICQ_ProfileNode(parent, storage);
            }

            #endregion
        }
        #endregion
        #endregion
    }
}
