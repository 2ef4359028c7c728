/*
 * Wraps a string parameter for WPF binding. Attribute updates arrive through OnValueChangeEvent or
 * AttributeChanged and are copied into properties that raise PropertyChanged. The
 * semicolon-separated ValueList attribute is split into an observable list of choices. If a
 * language manager is located during a value-list update, list entries and the value read from
 * Value are translated. A dictionary maps each translated entry back to its raw text, so assigning
 * a displayed choice to Value stores the untranslated string. The object registers with that
 * manager for language-change callbacks, which rebuild the list, and unregisters during
 * termination.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.ComponentModel;

using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    /// <summary>
    /// Wrapper for string versions of your parameters. Provides bindable properties to acces all relevant parameter attributes.!
    /// Note that depending on the context - some of these properties will not have any meaning. 
    /// </summary>
    public class WpfStringParameter : StringParameterProxy, INotifyPropertyChanged, ILanguageUser
    {
        #region Private Fields
        
        /// <summary>
        /// The Language manager to use for language support. Will be set the the value set
        /// on the ValueList property - but only if the manager is not set altready!
        /// </summary>
        private ILanguageManager languageManager = null;
        private string name;
        private string nspace;
        private string description;
        private string defaultValue;
        private ObservableCollection<string> valueList = new ObservableCollection<string>();
        /// <summary>
        /// Last raw ValueList string that was processed; UpdateValueList compares against it to
        /// skip rebuilding, and OnLanguageChanged clears it to force a rebuild.
        /// </summary>
        private string valueListString;
        /// <summary>
        /// Maps displayed (possibly translated) text to its raw list entry; e.g. raw "on;off"
        /// translated to "An" and "Aus" gives An-&gt;on and Aus-&gt;off.
        /// </summary>
        private Dictionary<string, string> valueDictionary = new Dictionary<string, string>();
        private bool autoApply;

        #endregion

        #region Constructors

        //Empty constructor for Xml serialization.
        public WpfStringParameter()
        {

        }

        /// <summary>
        /// Constructor specifying parameter path.
        /// </summary>
        /// <param name="path">The path to the container holding the parameter.</param>
        public WpfStringParameter(string path)
            : base(path)
        {
        }

        #endregion

        #region Public Properties 

        #region GUI-Bindable

        /// <summary>
        /// Get parameter name.
        /// </summary>
        public string Name
        {
            get { return name; }
            private set
            {
                // Unchanged assignments return early so bindings get no redundant notification;
                // only the attribute callbacks below assign through this private setter.
                if (this.name == value)
                    return;
                this.name = value;
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Get parameter namespace.
        /// </summary>
        public string Namespace
        {
            get { return nspace; }
            private set
            {
                if (this.nspace == value)
                    return;
                this.nspace = value;
                RaisePropertyChanged("Namespace");
            }
        }

        /// <summary>
        /// Get parameter description. 
        /// </summary>
        public string Description
        {
            get { return description; }
            private set
            {
                if (this.description == value)
                    return;
                this.description = value;
                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Get or set parameter value.
        /// </summary>
        /// <value>Parameter value.</value>
        public new string Value
        {
            get
            {
                // Reading goes through the language manager with Namespace as context once one is
                // set; without it the stored value is returned as is.
                string val = localValue;

                if (languageManager != null)
                    val = languageManager.GetString(Namespace, localValue);

                return val;
            }
            set
            {
                // A null assignment is ignored entirely, with no store and no notification.
                if (value == null)
                    return;

                string val = value;

                // A value chosen from the displayed list is turned back into its raw entry before
                // storing; text not in the dictionary is stored unchanged.
                if (valueDictionary.Keys.Contains(value))
                {
                    val = valueDictionary[value];
                }

                base.SetValue(val);

                // With AutoApply on, the new value is passed to AcceptChanges right away;
                // otherwise it is left for a later call.
                if (this.autoApply)
                    this.AcceptChanges();
            
                RaisePropertyChanged("Value");
            }
        }
        
        /// <summary>
        /// Get parameter default value.
        /// </summary>
        public string Default
        {
            get { return defaultValue; }
            private set
            {
                if (this.defaultValue == value)
                    return;
                this.defaultValue = value;
                RaisePropertyChanged("Default");
            }
        }

        /// <summary>
        /// Get parameter value list.
        /// </summary>
        public ObservableCollection<string> ValueList
        {
            get { return valueList; }
        }

        /// <summary>
        /// Rebuilds ValueList and valueDictionary from a raw semicolon-separated string,
        /// translating each entry when a language manager is available.
        /// </summary>
        private void UpdateValueList(string vl)
        {
            if (vl == this.valueListString)
                return;

            this.valueListString = vl;

            // The manager is looked up only while none is held, so a failed lookup is retried on
            // the next changed list. Advice registers this object so OnLanguageChanged is called
            // later.
            if (this.languageManager == null)
            {
                this.languageManager = ServiceLocator.LocateService<ILanguageManager>(Server);
                if (this.languageManager != null)
                    this.languageManager.Advice(this);
            }

            valueList.Clear();
            valueDictionary.Clear();

            // Splits on the ';' character; "a;b;a" yields a, b, a, and the duplicate is dropped
            // below.
            string[] s = vl.Split(";"[0]);

            string val;

            foreach (string strng in s)
            {
                val = strng;
                if (languageManager != null)
                    val = this.languageManager.GetString(nspace, strng);

                // Entries that translate to the same display text keep the first raw string, so
                // the list holds no duplicates and the dictionary holds no conflicting mappings.
                if (!valueList.Contains(val))
                {
                    this.valueDictionary[val] = strng;
                    valueList.Add(val);
                }
            }

            RaisePropertyChanged("ValueList");
            // The Value getter depends on the language manager, which may have just been found, so
            // bound controls are told to re-read it.
            if (this.Value != null)
                RaisePropertyChanged("Value");
        }

        public bool AutoApply
        {
            get { return this.autoApply; }
            set { this.autoApply = value; }
        }

        #endregion

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Override

        /// <summary>
        /// Applies every attribute present in the event. ValueList is processed after Namespace, so
        /// its entries are translated with the namespace from the same event. Value is always
        /// announced at the end because the base handler may have changed it.
        /// </summary>
        protected override void OnValueChangeEvent(ParameterProxy.ValueChangeEventArgs e)
        {
            base.OnValueChangeEvent(e);

            if (e.Attributes.Contains("Name"))
                Name = e.Attributes["Name"].Value as string;

            if (e.Attributes.Contains("Namespace"))
                Namespace = e.Attributes["Namespace"].Value as string;

            if (e.Attributes.Contains("Description"))
                Description = e.Attributes["Description"].Value as string;

            if (e.Attributes.Contains("ValueList"))
                UpdateValueList(e.Attributes["ValueList"].Value as string);

            if (e.Attributes.Contains("Default"))
                Default = e.Attributes["Default"].Value as string;

            RaisePropertyChanged("Value");
        }

        //To be called upon change in attributes. The contents of the attributeValue-argument 
        //is only valid inside this function call.
        protected override void AttributeChanged(string attributeName, object attributeValue, Object pIUnkParam)
        {
            // Handles one attribute per call; each branch returns after its match, since names are
            // mutually exclusive.
            base.AttributeChanged(attributeName, attributeValue, pIUnkParam);

            if (attributeName == "Name")
            {
                Name = attributeValue as string;
                return;
            }

            if (attributeName == "Namespace")
            {
                Namespace = attributeValue as string;
                return;
            }

            if (attributeName == "Description")
            {
                Description = attributeValue as string;
                return;
            }

            if (attributeName == "ValueList")
            {
                UpdateValueList(attributeValue as string);
                return;
            }

            if (attributeName == "Default")
            {
                Default = attributeValue as string;
            }
        }

        /// <summary>
        /// Call during termination routine.
        /// </summary>
        protected override void OnTerminating()
        {
            // Unregisters from the language manager before base termination so no language
            // callbacks reach a terminated object.
            if (this.languageManager != null)
            {
                this.languageManager.UnAdvice(this);
                this.languageManager = null;
            }

            base.OnTerminating();
        }
        
        #endregion

        #region ILanguageUser Members

        void ILanguageUser.OnLanguageChanged(object sender, EventArgs e)
        {
            // Clearing the stored string defeats the equality check in UpdateValueList, forcing
            // the list to be rebuilt with the new language's translations.
            string val = this.valueListString;
            this.valueListString = string.Empty;
            UpdateValueList(val);

            RaisePropertyChanged("Value");
        }

        #endregion
    }
}
