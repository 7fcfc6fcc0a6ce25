/*
 * Holds e-mail notification options: an on/off switch, a recipient list and a config file path,
 * each read and written through Get and Set from SerializableBase under the property's name. The
 * constructor and OnDeserializing both run Initialize, so new and deserialized instances start
 * disabled with no recipients.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Plugin.SEM.Infrastructure.Shared;
using System.Collections.Generic;

namespace Plugin.SEM.Model.Project
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class EmailNotificationSettings : SerializableBase, Plugin.SEM.Interfaces.IEmailNotificationSettings, INotifyPropertyChanged
    {
        public EmailNotificationSettings()
        {
            Initialize();
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Initialize();
            ApplyDefaultValues();
        }

        private void Initialize()
        {
            // Starts as a new empty list rather than null.
            Recipients = new List<string>();
            Enabled = false;
        }

        public List<string> Recipients
        {
            get { return Get("Recipients"); }
            set { Set(value, "Recipients"); }
        }

        public bool Enabled
        {
            get { return Get("Enabled"); }
            set { Set(value, "Enabled"); }
        }

        public string ConfigFileFullPath
        {
            get { return Get("ConfigFileFullPath"); }
            set { Set(value, "ConfigFileFullPath"); }
        }
    }
}
