// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>A line in a quest's journal.</summary>
    public class JournalLog
    {
        public TextObject LogText { get; }

        public JournalLog(TextObject logText)
        {
            LogText = logText;
        }
    }

    /// <summary>
    /// A quest: started, it joins the quest manager, registers its events and dialogs and writes its
    /// start log; completed or cancelled, it is finalized and leaves the quest manager.
    /// </summary>
    public abstract class QuestBase : MBObjectBase
    {
        public Hero QuestGiver { get; }

        public bool IsOngoing { get; private set; }

        public bool IsFinalized { get; private set; }

        public bool IsSuccessful { get; private set; }

        public List<JournalLog> JournalEntries { get; } = new List<JournalLog>();

        public abstract TextObject Title { get; }

        public virtual bool IsRemainingTimeHidden => false;

        public virtual bool IsQuestGiverHidden => false;

        protected QuestBase(string questId, Hero questGiver)
        {
            StringId = questId;
            QuestGiver = questGiver;
        }

        public void StartQuest()
        {
            IsOngoing = true;
            Campaign.Current.QuestManager.AddQuest(this);
            RegisterEvents();
            SetDialogs();
            OnStartQuest();
        }

        public void CompleteQuestWithSuccess()
        {
            if (IsFinalized)
            {
                return;
            }
            IsSuccessful = true;
            OnCompleteWithSuccess();
            Finish();
        }

        public void CompleteQuestWithCancel(TextObject cancelLog = null)
        {
            if (IsFinalized)
            {
                return;
            }
            if (cancelLog != null)
            {
                AddLog(cancelLog);
            }
            Finish();
        }

        /// <summary>Writes a line to the journal, and shows it unless hidden.</summary>
        protected JournalLog AddLog(TextObject text, bool hideInformation = false)
        {
            JournalLog log = new JournalLog(text);
            JournalEntries.Add(log);
            if (!hideInformation)
            {
                InformationManager.DisplayMessage(new InformationMessage(Title + ": " + text));
            }
            return log;
        }

        protected abstract void SetDialogs();

        protected abstract void InitializeQuestOnGameLoad();

        protected virtual void RegisterEvents()
        {
        }

        protected virtual void OnStartQuest()
        {
        }

        protected virtual void OnCompleteWithSuccess()
        {
        }

        private void Finish()
        {
            IsOngoing = false;
            IsFinalized = true;
            Campaign.Current.QuestManager.RemoveQuest(this);
        }
    }

    /// <summary>The quests in progress.</summary>
    public class QuestManager
    {
        private readonly List<QuestBase> _quests = new List<QuestBase>();

        public IReadOnlyList<QuestBase> Quests => _quests;

        internal void AddQuest(QuestBase quest) => _quests.Add(quest);

        internal void RemoveQuest(QuestBase quest) => _quests.Remove(quest);
    }
}
