// Stand-in for the game's TaleWorlds.MountAndBlade.View, not the game's code: just what ArmsDealer calls.
using System;

namespace TaleWorlds.MountAndBlade.View
{
    /// <summary>Marks a class whose view methods make the views of missions.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewCreatorModule : Attribute
    {
    }

    /// <summary>Marks the method that makes the views of the missions opened under this name; the stand-in opens no views by name, so the name is not kept.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ViewMethod : Attribute
    {
        public ViewMethod(string name)
        {
        }
    }

    /// <summary>A part of a mission's screen; no 3D and no screen here, so it shows nothing.</summary>
    public class MissionView : MissionBehaviour
    {
    }

    /// <summary>Makes a mission's standard views (menus, the agent's status, ...); here each is a plain view.</summary>
    public static class ViewCreator
    {
        public static MissionView CreateMissionSingleplayerEscapeMenu(bool isIronmanMode) => new MissionView();

        public static MissionView CreateOptionsUIHandler() => new MissionView();

        public static MissionView CreateMissionMainAgentEquipDropView(Mission mission) => new MissionView();

        public static MissionView CreateMissionAgentStatusUIHandler(Mission mission) => new MissionView();

        public static MissionView CreateMissionMainAgentEquipmentController(Mission mission) => new MissionView();

        public static MissionView CreateMissionMainAgentCheerBarkControllerView(Mission mission) => new MissionView();

        public static MissionView CreateMissionAgentLockVisualizerView(Mission mission) => new MissionView();

        public static MissionView CreateSingleplayerMissionKillNotificationUIHandler() => new MissionView();

        public static MissionView CreatePhotoModeView() => new MissionView();
    }

    /// <summary>The single-player mission's screen handling.</summary>
    public class MissionSingleplayerViewHandler : MissionView
    {
    }

    /// <summary>Outlines the items the player can pick up.</summary>
    public class MissionItemContourControllerView : MissionView
    {
    }

    /// <summary>A piece of a mission's music.</summary>
    public abstract class MusicBaseComponent
    {
    }

    /// <summary>Plays the mission's music; no sound here, so the pieces are not kept.</summary>
    public class MusicMissionView : MissionView
    {
        public MusicMissionView(MusicBaseComponent[] components)
        {
        }
    }
}
