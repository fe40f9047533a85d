// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
using System;
using System.Collections.Generic;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace TaleWorlds.Core
{
    public class InformationMessage
    {
        public string Information;
        public Color Color;
        public string SoundEventPath = "";

        public InformationMessage(string information)
            : this(information, Colors.White)
        {
        }

        public InformationMessage(string information, Color color)
        {
            Information = information;
            Color = color;
        }

        /// <summary>A message that plays the sound event at the path when shown.</summary>
        public InformationMessage(string information, string soundEventPath)
            : this(information, Colors.White)
        {
            SoundEventPath = soundEventPath;
        }
    }

    /// <summary>
    /// Prints each message, and keeps the inquiry that is shown until a player (the host or a test)
    /// answers it.
    /// </summary>
    public static class InformationManager
    {
        public static readonly List<InformationMessage> Messages = new List<InformationMessage>();

        /// <summary>The open inquiry: an InquiryData, a TextInquiryData or a MultiSelectionInquiryData.</summary>
        public static object OpenInquiry { get; private set; }

        public static bool PauseGameOnInquiry { get; private set; }

        /// <summary>
        /// Here a message is only recorded in Messages and written to the console, where the game
        /// shows it on screen; a message with a sound and empty text prints only the sound line.
        /// </summary>
        public static void DisplayMessage(InformationMessage message)
        {
            Messages.Add(message);
            if (!string.IsNullOrEmpty(message.SoundEventPath))
            {
                Console.WriteLine("[sound] " + message.SoundEventPath);
            }
            if (message.Information != "" || string.IsNullOrEmpty(message.SoundEventPath))
            {
                Console.WriteLine("[message] " + message.Information);
            }
        }

        /// <summary>
        /// The priority and the announcer character are ignored here; the game uses them when it
        /// shows the quick information, the announcer with a portrait.
        /// </summary>
        public static void AddQuickInformation(TextObject message, int priority = 0, BasicCharacterObject announcerCharacter = null, string soundEventPath = "")
        {
            DisplayMessage(new InformationMessage(message.ToString(), soundEventPath));
        }

        public static void ShowInquiry(InquiryData data, bool pauseGameActiveState = false)
        {
            Show(data, pauseGameActiveState);
        }

        public static void ShowTextInquiry(TextInquiryData data, bool pauseGameActiveState = false)
        {
            Show(data, pauseGameActiveState);
        }

        public static void ShowMultiSelectionInquiry(MultiSelectionInquiryData data, bool pauseGameActiveState = false)
        {
            Show(data, pauseGameActiveState);
        }

        private static void Show(object data, bool pause)
        {
            OpenInquiry = data;
            PauseGameOnInquiry = pause;
        }

        /// <summary>The player's answer closes the inquiry before its action runs, so the action may open another.</summary>
        public static void CloseInquiry()
        {
            OpenInquiry = null;
        }

        /// <summary>The player presses the affirmative (true) or negative button of the open yes/no inquiry.</summary>
        public static void AnswerInquiry(bool affirmative)
        {
            InquiryData data = (InquiryData)OpenInquiry;
            CloseInquiry();
            (affirmative ? data.AffirmativeAction : data.NegativeAction)?.Invoke();
        }

        /// <summary>The player types a text into the open text inquiry and confirms; a text that its
        /// condition refuses can't be confirmed.</summary>
        public static bool AnswerTextInquiry(string text)
        {
            TextInquiryData data = (TextInquiryData)OpenInquiry;
            if (data.TextCondition != null && !data.TextCondition(text))
            {
                return false;
            }
            CloseInquiry();
            data.AffirmativeAction?.Invoke(text);
            return true;
        }

        /// <summary>The player picks elements of the open multi-selection inquiry by index and confirms.</summary>
        public static void AnswerMultiSelectionInquiry(IEnumerable<int> indices)
        {
            MultiSelectionInquiryData data = (MultiSelectionInquiryData)OpenInquiry;
            List<InquiryElement> chosen = new List<InquiryElement>();
            foreach (int index in indices)
            {
                // An index out of range throws here, and the same index given twice adds its
                // element twice; IsEnabled is not checked, so a greyed-out element can be picked,
                // which the game's inquiry does not allow.
                chosen.Add(data.InquiryElements[index]);
            }
            if (chosen.Count > data.MaxSelectableOptionCount)
            {
                throw new InvalidOperationException("More elements chosen than the inquiry allows.");
            }
            CloseInquiry();
            data.AffirmativeAction?.Invoke(chosen);
        }

        /// <summary>The player closes the open inquiry with its negative button.</summary>
        public static void CancelInquiry()
        {
            object data = OpenInquiry;
            CloseInquiry();
            if (data is InquiryData inquiry)
            {
                inquiry.NegativeAction?.Invoke();
            }
            else if (data is TextInquiryData textInquiry)
            {
                textInquiry.NegativeAction?.Invoke();
            }
            else if (data is MultiSelectionInquiryData multiSelection)
            {
                multiSelection.NegativeAction?.Invoke(new List<InquiryElement>());
            }
        }
    }

    public class InquiryData
    {
        public string TitleText;
        public string Text;
        public bool IsAffirmativeOptionShown;
        public bool IsNegativeOptionShown;
        public string AffirmativeText;
        public string NegativeText;
        public Action AffirmativeAction;
        public Action NegativeAction;
        public string SoundEventPath;

        public InquiryData(string titleText, string text, bool isAffirmativeOptionShown, bool isNegativeOptionShown,
            string affirmativeText, string negativeText, Action affirmativeAction, Action negativeAction, string soundEventPath = "")
        {
            TitleText = titleText;
            Text = text;
            IsAffirmativeOptionShown = isAffirmativeOptionShown;
            IsNegativeOptionShown = isNegativeOptionShown;
            AffirmativeText = affirmativeText;
            NegativeText = negativeText;
            AffirmativeAction = affirmativeAction;
            NegativeAction = negativeAction;
            SoundEventPath = soundEventPath;
        }
    }

    public class TextInquiryData
    {
        public string TitleText;
        public string Text;
        public bool IsAffirmativeOptionShown;
        public bool IsNegativeOptionShown;
        public string AffirmativeText;
        public string NegativeText;
        public Action<string> AffirmativeAction;
        public Action NegativeAction;
        public bool ShouldInputBeObfuscated;
        public Func<string, bool> TextCondition;
        public string SoundEventPath;
        public string DefaultInputText;

        public TextInquiryData(string titleText, string text, bool isAffirmativeOptionShown, bool isNegativeOptionShown,
            string affirmativeText, string negativeText, Action<string> affirmativeAction, Action negativeAction,
            bool shouldInputBeObfuscated = false, Func<string, bool> textCondition = null, string soundEventPath = "",
            string defaultInputText = "")
        {
            DefaultInputText = defaultInputText;
            TitleText = titleText;
            Text = text;
            IsAffirmativeOptionShown = isAffirmativeOptionShown;
            IsNegativeOptionShown = isNegativeOptionShown;
            AffirmativeText = affirmativeText;
            NegativeText = negativeText;
            AffirmativeAction = affirmativeAction;
            NegativeAction = negativeAction;
            ShouldInputBeObfuscated = shouldInputBeObfuscated;
            TextCondition = textCondition;
            SoundEventPath = soundEventPath;
        }
    }

    public class InquiryElement
    {
        public object Identifier;
        public string Title;
        public ImageIdentifier ImageIdentifier;
        public bool IsEnabled = true;
        public string Hint;

        public InquiryElement(object identifier, string title, ImageIdentifier imageIdentifier)
        {
            Identifier = identifier;
            Title = title;
            ImageIdentifier = imageIdentifier;
        }

        /// <summary>An element that may be greyed out, with the hint saying why.</summary>
        public InquiryElement(object identifier, string title, ImageIdentifier imageIdentifier, bool isEnabled, string hint)
            : this(identifier, title, imageIdentifier)
        {
            IsEnabled = isEnabled;
            Hint = hint;
        }
    }

    public class MultiSelectionInquiryData
    {
        public string TitleText;
        public string DescriptionText;
        public List<InquiryElement> InquiryElements;
        public bool IsExitShown;
        public int MaxSelectableOptionCount;
        public string AffirmativeText;
        public string NegativeText;
        public Action<List<InquiryElement>> AffirmativeAction;
        public Action<List<InquiryElement>> NegativeAction;
        public string SoundEventPath;

        public MultiSelectionInquiryData(string titleText, string descriptionText, List<InquiryElement> inquiryElements,
            bool isExitShown, int maxSelectableOptionCount, string affirmativeText, string negativeText,
            Action<List<InquiryElement>> affirmativeAction, Action<List<InquiryElement>> negativeAction, string soundEventPath = "")
        {
            TitleText = titleText;
            DescriptionText = descriptionText;
            InquiryElements = inquiryElements;
            IsExitShown = isExitShown;
            MaxSelectableOptionCount = maxSelectableOptionCount;
            AffirmativeText = affirmativeText;
            NegativeText = negativeText;
            AffirmativeAction = affirmativeAction;
            NegativeAction = negativeAction;
            SoundEventPath = soundEventPath;
        }
    }

    /// <summary>A picture of a character or item in an inquiry; here only what it shows.</summary>
    public class ImageIdentifier
    {
        public string Id;

        public ImageIdentifier(CharacterCode characterCode)
        {
            Id = characterCode?.Code;
        }
    }

    public class CharacterCode
    {
        public string Code;

        public static CharacterCode CreateFrom(BasicCharacterObject character)
        {
            // The game builds a character code from the character's body and equipment; this stub
            // stores only its StringId, and null for a null character.
            return new CharacterCode { Code = character?.StringId };
        }
    }
}
