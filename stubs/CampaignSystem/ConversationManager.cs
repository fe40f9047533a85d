// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: the recorded
// conversation lines and the conversation that is open.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>
    /// A conversation starts at token "start". The other side says the first line open at the
    /// current token (highest priority first); where none is open, the player chooses among the open
    /// player lines. A line runs its consequence and leads to its output token; "close_window", or a
    /// token with no open line, ends the conversation.
    /// </summary>
    public class ConversationManager
    {
        private readonly List<ConversationSentence> _sentences = new List<ConversationSentence>();

        public IReadOnlyList<ConversationSentence> Sentences => _sentences;

        public bool IsConversationInProgress { get; private set; }

        public string CurrentToken { get; private set; }

        /// <summary>Every line said in the open conversation, as "speaker: text".</summary>
        public List<string> SaidLines { get; } = new List<string>();

        public CharacterObject OneToOneConversationCharacter { get; private set; }

        public Hero OneToOneConversationHero => OneToOneConversationCharacter?.HeroObject;

        public ConversationSentence AddSentence(ConversationSentence sentence)
        {
            _sentences.Add(sentence);
            return sentence;
        }

        public void StartConversation(CharacterObject character)
        {
            OneToOneConversationCharacter = character;
            IsConversationInProgress = true;
            SaidLines.Clear();
            GoTo("start");
        }

        /// <summary>The player lines open at the current token.</summary>
        public List<ConversationSentence> GetPlayerOptions()
        {
            return IsConversationInProgress ? OpenLines(CurrentToken, true) : new List<ConversationSentence>();
        }

        public void ChooseOption(ConversationSentence sentence)
        {
            if (sentence.OnClickableCondition != null && !sentence.OnClickableCondition(out _))
            {
                return;
            }
            Say(Hero.MainHero?.Name?.ToString() ?? "Player", sentence);
        }

        public void EndConversation()
        {
            if (!IsConversationInProgress)
            {
                return;
            }
            CharacterObject character = OneToOneConversationCharacter;
            IsConversationInProgress = false;
            CurrentToken = null;
            OneToOneConversationCharacter = null;
            if (character?.HeroObject != null)
            {
                character.HeroObject.HasMet = true;
            }
            CampaignEvents.ConversationEnded.Invoke(character);
        }

        private List<ConversationSentence> OpenLines(string token, bool isPlayer)
        {
            return _sentences.Where(s => s.IsPlayer == isPlayer && s.InputToken == token && (s.OnCondition == null || s.OnCondition()))
                .OrderByDescending(s => s.Priority).ToList();
        }

        private void Say(string speaker, ConversationSentence sentence)
        {
            string line = speaker + ": " + sentence.Text;
            SaidLines.Add(line);
            Console.WriteLine("[conversation] " + line);
            sentence.OnConsequence?.Invoke();
            GoTo(sentence.OutputToken);
        }

        private void GoTo(string token)
        {
            CurrentToken = token;
            if (!IsConversationInProgress)
            {
                return;
            }
            if (token == "close_window")
            {
                EndConversation();
                return;
            }
            ConversationSentence line = OpenLines(token, false).FirstOrDefault();
            if (line != null)
            {
                Say(OneToOneConversationCharacter?.Name?.ToString() ?? "", line);
            }
            else if (OpenLines(token, true).Count == 0)
            {
                EndConversation();
            }
        }
    }
}
