/*
 * Defines a story quest, with its timer and giver hidden, that succeeds when the bank behavior
 * raises its static GetLegacySuccess event. The quest logs a start entry when it begins and an end
 * entry on success. Its nested type definer registers the class so a running quest can be saved
 * and reloaded.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.SaveSystem;
using StoryMode;

namespace ArmsDealer
{
    public class StoryLegacyIssueQuest : StoryModeQuestBase
    {
        public class StoryLegacyIssueQuestBehaviorTypeDefiner : CampaignBehaviorBase.SaveableCampaignBehaviorTypeDefiner
        {
            /// <summary>
            /// Passes a fixed id to the base definer, and changing it would stop saves that hold
            /// this quest from loading.
            /// </summary>
            public StoryLegacyIssueQuestBehaviorTypeDefiner()
                : base(20209527)
            {
            }

            protected override void DefineClassTypes()
            {
                base.AddClassDefinition(typeof(StoryLegacyIssueQuest), 1);
            }
        }

        private TextObject _startQuestLog
        {
            get
            {
                return new TextObject("{=adIssueLegacyStartLog}");
            }
        }

        private TextObject _endQuestLog
        {
            get
            {
                return new TextObject("{=adIssueLegacyEndLog}");
            }
        }

        public override TextObject Title
        {
            get
            {
                return new TextObject("{=adIssueLegacy}");
            }
        }

        protected override void SetDialogs() { }

        public override bool IsRemainingTimeHidden
        {
            get
            {
                return true;
            }
        }

        public override bool IsQuestGiverHidden
        {
            get
            {
                return true;
            }
        }

        public StoryLegacyIssueQuest(Hero questGiver) : base("ad_issue_legacy", questGiver)
        {
            // Subscribes at creation so that a newly started quest already reacts to the event.
            BankCampaignBehavior.GetLegacySuccess += HandleGetLegacySuccess;
        }

        protected override void InitializeQuestOnGameLoad()
        {
        }

        protected override void RegisterEvents()
        {
            // Removing the handler first leaves one subscription even when both the constructor
            // and this method run, so a single event does not complete the quest twice.
            BankCampaignBehavior.GetLegacySuccess -= HandleGetLegacySuccess;
            BankCampaignBehavior.GetLegacySuccess += HandleGetLegacySuccess;
        }

        protected override void OnStartQuest()
        {
            AddLog(this._startQuestLog, true);
        }

        public void HandleGetLegacySuccess()
        {
            // Reached only through the static event, since SetDialogs is empty and no dialog leads
            // here.
            CompleteQuestWithSuccess();
        }

        protected override void OnCompleteWithSuccess()
        {
            // Adds the closing log entry once the quest has succeeded.
            AddLog(this._endQuestLog, false);
        }
    }
}
