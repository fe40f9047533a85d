/*
 * Detects characters and heroes whose string id contains an edit marker, and rebuilds a
 * character's equipment roster from one battle set and one civilian set. SetEquipmentRoster clones
 * both sets and forces each clone's type. It puts them in a new roster in the order battle, then
 * civilian, and has the character reinitialize its equipment. It can also reset the character's
 * hero-related fields to a plain guard. Writes made through TrySetField ignore failures, but the
 * two roster writes in SetEquipmentRoster let exceptions propagate.
 */
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;

namespace ArmsDealer.Utils
{
	internal static class GuardTroopState
	{
		public static bool IsTemporaryEditCharacter(CharacterObject character)
		{
			return ((character != null) ? ((MBObjectBase)character).StringId : null) != null && ((MBObjectBase)character).StringId.Contains(GuardTroopState.TemporaryEditMarker);
		}

		/// <summary>
		/// Returns true when the hero's own id or its CharacterObject's id contains the marker, and
		/// false for a null hero.
		/// </summary>
		public static bool IsTemporaryEditHero(Hero hero)
		{
			bool result;
			if (((hero != null) ? ((MBObjectBase)hero).StringId : null) != null && ((MBObjectBase)hero).StringId.Contains(GuardTroopState.TemporaryEditMarker))
			{
				result = true;
			}
			else
			{
				CharacterObject characterObject = (hero != null) ? hero.CharacterObject : null;
				bool? flag = (characterObject != null) ? new bool?(((MBObjectBase)characterObject).StringId.Contains(GuardTroopState.TemporaryEditMarker)) : null;
				result = (flag != null && flag.GetValueOrDefault());
			}
			return result;
		}

		/// <summary>
		/// Does nothing for null. Clears the hero link and the basic-hero flag and sets the
		/// occupation to Guard, in that order. Each write is independent, so one failing write does
		/// not stop the others.
		/// </summary>
		public static void RestoreGuardIdentity(CharacterObject guard)
		{
			bool flag = guard == null;
			if (!flag)
			{
				GuardTroopState.TrySetField(guard, "_heroObject", null);
				GuardTroopState.TrySetField(guard, "_isBasicHero", false);
				GuardTroopState.TrySetField(guard, "_occupation", Occupation.Guard);
			}
		}

		public static void SetEquipmentRoster(CharacterObject character, Equipment battleEquipment, Equipment civilianEquipment, bool restoreGuardIdentity)
		{
			// A null input set becomes a fresh empty set of the requested type, so the roster
			// always holds exactly two entries.
			Equipment equipment = GuardTroopState.CloneAsType(battleEquipment, Equipment.EquipmentType.Battle);
			Equipment equipment2 = GuardTroopState.CloneAsType(civilianEquipment, Equipment.EquipmentType.Civilian);
			MBEquipmentRoster mbequipmentRoster = new MBEquipmentRoster();
			LogicArms.SetNonPublicField(mbequipmentRoster, "_equipments", new MBList<Equipment>
			{
				equipment,
				equipment2
			});
			LogicArms.SetNonPublicField(character, "_equipmentRoster", mbequipmentRoster);
			// Runs only after the roster field has been replaced, so it works from the new sets.
			character.InitializeEquipmentsOnLoad(character);
			// The identity reset comes after equipment initialization, so the guard field values
			// are the ones left in place.
			if (restoreGuardIdentity)
			{
				GuardTroopState.RestoreGuardIdentity(character);
			}
		}

		public static Equipment CloneAsType(Equipment equipment, Equipment.EquipmentType equipmentType)
		{
			Equipment clone;
			if (equipment != null)
			{
				Equipment equipment2 = equipment;
				// The clone's type is overwritten just below, so a civilian set passed in as
				// battle equipment ends up typed as battle.
				clone = equipment2.Clone(false);
			}
			else
			{
				clone = new Equipment(equipmentType);
			}
			Equipment equipment3 = clone;
			GuardTroopState.TrySetField(equipment3, "_equipmentType", equipmentType);
			return equipment3;
		}

		/// <summary>
		/// Swallows every exception, so a missing or renamed field leaves that value unchanged
		/// instead of aborting the caller.
		/// </summary>
		private static void TrySetField(object instance, string fieldName, object value)
		{
			try
			{
				LogicArms.SetNonPublicField(instance, fieldName, value);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Any id that contains this substring anywhere counts as a temporary edit.
		/// </summary>
		public const string TemporaryEditMarker = "_AD_Edit_";
	}
}
