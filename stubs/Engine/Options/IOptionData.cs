// Stand-in for the game's TaleWorlds.Engine.Options, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.Engine.Options
{
    /// <summary>One option of an options screen: its value as a float, and Commit to apply it.</summary>
    public interface IOptionData
    {
        float GetValue(bool forceRefresh);

        void SetValue(float value);

        void Commit();
    }

    /// <summary>An on/off option: 1 is on, 0 is off.</summary>
    public interface IBooleanOptionData : IOptionData
    {
    }

    /// <summary>A slider option between a minimum and a maximum, in whole steps when discrete.</summary>
    public interface INumericOptionData : IOptionData
    {
        float GetMinValue();

        float GetMaxValue();

        bool GetIsDiscrete();
    }

    /// <summary>An option whose value is the index of one of a fixed number of choices.</summary>
    public interface ISelectionOptionData : IOptionData
    {
        int GetSelectableOptionsLimit();
    }
}
