/*
 * Maps each Key to the localized strings for a new-user hint: a title, body text, a suggestion
 * and, for some keys, separate mobile text or a mobile suggestion. Lookup goes through a lazily
 * created single instance. Its Messages property builds a fresh dictionary on each access,
 * resolving every string through I18N at that moment. GetMessageContent returns the entry for a
 * key, or null when there is none. HasMobileText and HasMobileSuggestion report whether the
 * optional mobile strings were set.
 */
using System.Collections.Generic;

namespace Talratix
{
    /// <summary>
    /// Only GetMessageContent, the nested MessageContent and Key are reachable from outside; the
    /// constructor and GetInstance are private.
    /// </summary>
    class NewUserMessage
    {
        /// <summary>
        /// Set on the first call to GetInstance and kept for the life of the process. The object
        /// holds no instance data, because Messages is rebuilt on every read.
        /// </summary>
        static NewUserMessage instance;

        /// <summary>
        /// Because this is expression-bodied, each read builds a new dictionary with new
        /// MessageContent objects and calls I18N.String for every field again, so changes to a
        /// returned MessageContent never reach later lookups. The collection initializer calls Add,
        /// so listing a key twice would throw ArgumentException on every read. Entries leave
        /// MobileText or MobileSuggestion null where they are not set: Bookmarks1 and DApps3 set
        /// both, HomeDApps2 and HomeDevices3 set only MobileText, and keys such as Sharing1 set
        /// neither.
        /// </summary>
        Dictionary<Key, MessageContent> Messages => new Dictionary<Key, MessageContent>
        {
            {
                Key.DApps1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumDApps1Title),
                    Text = I18N.String(I18N.NumDApps1Text),
                    Suggestion = I18N.String(I18N.NumDApps1Suggestion),
                    MobileSuggestion = I18N.String(I18N.NumDApps1MobileSuggestion)
                }
            },
            {
                Key.SoftDevices1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumSoftDevices1Title),
                    Text = I18N.String(I18N.NumSoftDevices1Text),
                    Suggestion = I18N.String(I18N.NumSoftDevices1Suggestion)
                }
            },
            {
                Key.MakerWanted1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumMakerWanted1Title),
                    Text = I18N.String(I18N.NumMakerWanted1Text),
                    Suggestion = I18N.String(I18N.NumMakerWanted1Suggestion)
                }
            },
            {
                Key.Bookmarks1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumBookmarks1Title),
                    Text = I18N.String(I18N.NumBookmarks1Text),
                    Suggestion = I18N.String(I18N.NumBookmarks1Suggestion),

                    MobileText = I18N.String(I18N.NumBookmarks1MobileText),
                    MobileSuggestion = I18N.String(I18N.NumBookmarks1MobileSuggestion)
                }
            },
            {
                Key.SoftDevices2,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumSoftDevices2Title),
                    Text = I18N.String(I18N.NumSoftDevices2Text),
                    Suggestion = I18N.String(I18N.NumSoftDevices2Suggestion),
                    MobileSuggestion = I18N.String(I18N.NumSoftDevices2MobileSuggestion)
                }
            },
            {
                Key.HomeDApps1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumHomeDApps1Title),
                    Text = I18N.String(I18N.NumHomeDApps1Text),
                    Suggestion = I18N.String(I18N.NumHomeDApps1Suggestion),
                    MobileSuggestion = I18N.String(I18N.NumHomeDApps1MobileSuggestion)
                }
            },
            {
                Key.HomeDApps2,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumHomeDApps2Title),
                    Text = I18N.String(I18N.NumHomeDApps2Text),
                    Suggestion = I18N.String(I18N.NumHomeDApps2Suggestion),
                    MobileText = I18N.String(I18N.NumHomeDApps2MobileText)
                }
            },
            {
                Key.DApps2,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumDApps2Title),
                    Text = I18N.String(I18N.NumDApps2Text),
                    Suggestion = I18N.String(I18N.NumDApps2Suggestion)
                }
            },
            {
                Key.HomeDevices3,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumHomeDevices3Title),
                    Text = I18N.String(I18N.NumHomeDevices3Text),
                    Suggestion = I18N.String(I18N.NumHomeDevices3Suggestion),
                    MobileText =I18N.String(I18N.NumHomeDevices3MobileText)
                }
            },
            {
                Key.HomeDevices1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumHomeDevices1Title),
                    Text = I18N.String(I18N.NumHomeDevices1Text),
                    Suggestion = I18N.String(I18N.NumHomeDevices1Suggestion),
                    MobileSuggestion = I18N.String(I18N.NumHomeDevices1MobileSuggestion)
                }
            },
            {
                Key.SoftPanel1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumSoftPanel1Title),
                    Text = I18N.String(I18N.NumSoftPanel1Text),
                    Suggestion = I18N.String(I18N.NumSoftPanel1Suggestion)
                }
            },
            {
                Key.DApps4,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumDApps4Title),
                    Text = I18N.String(I18N.NumDApps4Text),
                    Suggestion = I18N.String(I18N.NumDApps4Suggestion)
                }
            },
            {
                Key.DApps3,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumDApps3Title),
                    Text = I18N.String(I18N.NumDApps3Text),
                    Suggestion = I18N.String(I18N.NumDApps3Suggestion),
                    MobileText = I18N.String(I18N.NumDApps3MobileText),
                    MobileSuggestion = I18N.String(I18N.NumDApps3MobileSuggestion)
                }
            },
            {
                Key.Sharing1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumSharing1Title),
                    Text = I18N.String(I18N.NumSharing1Text),
                    Suggestion = I18N.String(I18N.NumSharing1Suggestion)
                }
            },
            {
                Key.Sharing2,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumSharing2Title),
                    Text = I18N.String(I18N.NumSharing2Text),
                    Suggestion = I18N.String(I18N.NumSharing2Suggestion)
                }
            },
            {
                Key.Sharing3,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumSharing3Title),
                    Text = I18N.String(I18N.NumSharing3Text),
                    Suggestion = I18N.String(I18N.NumSharing3Suggestion)
                }
            },
            {
                Key.Sharing4,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumSharing4Title),
                    Text = I18N.String(I18N.NumSharing4Text),
                    Suggestion = I18N.String(I18N.NumSharing4Suggestion)
                }
            },
            {
                Key.Sharing5,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumSharing5Title),
                    Text = I18N.String(I18N.NumSharing5Text),
                    Suggestion = I18N.String(I18N.NumSharing5Suggestion)
                }
            },
            {
                Key.Publish1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumPublish1Title),
                    Text = I18N.String(I18N.NumPublish1Text),
                    Suggestion = I18N.String(I18N.NumPublish1Suggestion),
                    MobileSuggestion = I18N.String(I18N.NumPublish1MobileSuggestion)
                }
            },
            {
                Key.HomeDevices2,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumHomeDevices2Title),
                    Text = I18N.String(I18N.NumHomeDevices2Text),
                    Suggestion = I18N.String(I18N.NumHomeDevices2Suggestion)
                }
            },
            {
                Key.Vetting1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumVetting1Title),
                    Text = I18N.String(I18N.NumVetting2Text),
                    Suggestion = I18N.String(I18N.NumVetting2Suggestion)
                }
            },

            {
                Key.DeviceScript1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumDeviceScript1Title),
                    Text = I18N.String(I18N.NumDeviceScript1Text),
                    Suggestion = I18N.String(I18N.NumDeviceScript1Suggestion),
                }
            },
            {
                Key.DeviceScript2,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumDeviceScript2Title),
                    Text = I18N.String(I18N.NumDeviceScript2Text),
                    Suggestion = I18N.String(I18N.NumDeviceScript2Suggestion),
                }
            },
            {
                Key.DseInputs1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumDeviceScriptInputs1Title),
                    Text = I18N.String(I18N.NumDeviceScriptInputs1Text),
                    Suggestion = I18N.String(I18N.NumDeviceScriptInputs1Suggestion),
                }
            },
            {
                Key.DseValues1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumDeviceScriptValues1Title),
                    Text = I18N.String(I18N.NumDeviceScriptValues1Text),
                    Suggestion = I18N.String(I18N.NumDeviceScriptValues1Suggestion),
                }
            },
            {
                Key.DseRules1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumDeviceScriptRules1Title),
                    Text = I18N.String(I18N.NumDeviceScriptRules1Text),
                    Suggestion = I18N.String(I18N.NumDeviceScriptRules1Suggestion),
                }
            },
            {
                Key.DseLibraries1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumDeviceScriptLibraries1Title),
                    Text = I18N.String(I18N.NumDeviceScriptLibaries1Text),
                    Suggestion = I18N.String(I18N.NumDeviceScriptLibraries1Suggestion),
                }
            },
            {
                Key.DseDevices1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumDeviceScriptDevices1Title),
                    Text = I18N.String(I18N.NumDeviceScriptDevices1Text),
                    Suggestion = I18N.String(I18N.NumDeviceScriptDevices1Suggestion),
                }
            },
            {
                Key.DseVariables1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumDeviceScriptVariables1Title),
                    Text = I18N.String(I18N.NumDeviceScriptVariables1Text),
                    Suggestion = I18N.String(I18N.NumDeviceScriptVariables1Suggestion),
                }
            },
            {
                Key.MapperEditor1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumMapperEditor1Title),
                    Text = I18N.String(I18N.NumMapperEditor1Text),
                    Suggestion = I18N.String(I18N.NumMapperEditor1Suggestion),
                }
            },
            {
                Key.Widgets1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumWidgets1Title),
                    Text = I18N.String(I18N.NumWidgets1Text),
                    Suggestion = I18N.String(I18N.NumWidgets1Suggestion),
                }
            },
            {
                Key.SoftDeviceEditor1,
                new MessageContent
                {
                    Title = I18N.String(I18N.NumSoftDeviceEditor1Title),
                    Text = I18N.String(I18N.NumSoftDeviceEditor1Text),
                    Suggestion = I18N.String(I18N.NumSoftDeviceEditor1Suggestion),
                }
            },
        };


        /// <summary>
        /// Private by default, so the only instance comes from GetInstance.
        /// </summary>
        NewUserMessage()
        {
            
        }

        /// <summary>
        /// Creates the instance on first use with a plain null check and no locking; since the
        /// object has no instance state, any instance yields the same content.
        /// </summary>
        static NewUserMessage GetInstance()
        {
            if (instance == null)
                instance = new NewUserMessage();

            return instance;
        }

        /// <summary>
        /// Static entry point for all lookups; callers must handle a null result before reading the
        /// strings.
        /// </summary>
        public static MessageContent GetMessageContent(Key key)
        {
            // Checking first turns a missing key into null instead of the KeyNotFoundException the
            // indexer would throw. Every declared Key member has an entry, so this happens only
            // for an undeclared value such as (Key)99 or for a member added to Key without a
            // dictionary entry.
            if (!GetInstance().Messages.ContainsKey(key))
                return null;
            // Reads Messages a second time, which builds a second dictionary; the returned object
            // comes from that build, and its strings are resolved during this call.
            return GetInstance().Messages[key];
        }

        /// <summary>
        /// Plain holder for one message's strings with public setters; every entry sets Title, Text
        /// and Suggestion, while the two mobile strings are optional.
        /// </summary>
        internal class MessageContent
        {
            public string Title { get; set; }
            public string Text { get; set; }
            /// <summary>
            /// Null for keys that have no mobile-specific body text.
            /// </summary>
            public string MobileText { get; set; }
            public string Suggestion { get; set; }
            /// <summary>
            /// Null for keys that have no mobile-specific suggestion; DApps1, SoftDevices2,
            /// HomeDevices1 and Publish1 are among those that set it.
            /// </summary>
            public string MobileSuggestion { get; set; }

            /// <summary>
            /// Counts both null and an empty string as absent, so an empty mobile string also
            /// reports false.
            /// </summary>
            public bool HasMobileText => !string.IsNullOrEmpty(MobileText);
            public bool HasMobileSuggestion => !string.IsNullOrEmpty(MobileSuggestion);
        }

        /// <summary>
        /// Members take implicit values 0 to 31 in declaration order, so DApps1 is 0 and
        /// SoftDeviceEditor1 is 31. The order is not by name: for example, DApps4 (11) comes before
        /// DApps3 (12). Inserting or reordering members changes the numbers of every member after
        /// that point, which matters wherever a numeric value is stored.
        /// </summary>
        public enum Key
        {
              /// <summary>
              /// Each member here needs a matching entry in Messages, or GetMessageContent returns
              /// null for it.
              /// </summary>
              DApps1
            , SoftDevices1
            , MakerWanted1
            , Bookmarks1
            , SoftDevices2
            , HomeDApps1
            , HomeDApps2
            , DApps2
            , HomeDevices3
            , HomeDevices1
            , SoftPanel1
            , DApps4
            , DApps3
            , Sharing1
            , Sharing2
            , Sharing3
            , Sharing4
            , Sharing5
            , Publish1
            , HomeDevices2
            , Vetting1
            , DeviceScript1
            , DeviceScript2
            , DseInputs1
            , DseValues1
            , DseRules1
            , DseLibraries1
            , DseDevices1
            , DseVariables1
            , MapperEditor1
            , Widgets1
            , SoftDeviceEditor1
        };
    }

}
