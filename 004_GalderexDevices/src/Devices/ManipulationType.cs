/*
 * Enumerates operations and events recorded on a device, from power changes and warnings to user,
 * card, time and access-control changes, with OTHER as catch-all. Without explicit values,
 * TURN_ON_MACHINE is 0 and each following member counts up by one.
 */
using Galderex.Common;

namespace Galderex.Devices.Devices
{
	public enum ManipulationType
	{
		TURN_ON_MACHINE,
		TURN_OFF_MACHINE,
		FAILED_TO_AUTHENTICATION_WARNING,
		ANTI_DISMANTLE_WARNING,
		ENTER_MENU,
		CHANGE_OPTION,
		BACKUP_TO_ENROLL_FINGERPRINT,
		ADD_PASSWORD,
		TO_REGISTER_HID_CARD,
		DELETE_USER,
		DELETE_FINGERPRINT,
		DELETE_PASSWORD,
		DELETE_RF_CARD,
		CLEAN_DATA,
		CREATE_MF_CARD,
		ENROLL_MF_CARD,
		REGISTER_MF_CARD,
		DELETE_MF_CARD_REGISTRATION,
		CLEAN_MF_CARD_CONTENT,
		TRANSFER_REGISTRATION_DATA_TO_CARD,
		COPY_DATA_FROM_CARD_TO_DEVICE,
		SET_TIME_ON_DEVICE,
		RESTORE_LEAVING_FACTORY_OPTION,
		CLEAR_ATTENDANCE_RECORD,
		CLEAR_ADMIN_PRIVILEGE,
		REVISE_ACCESS_CONTROL_OPTION,
		REVISE_USE_ACCESS_CONTROL_OPTION,
		REVISE_TIME_ZONE_ACCESS_CONTROL_OPTION,
		REVISE_UNLOCK_COMBINATION,
		UNLOCK,
		ENROLL_USER,
		OTHER
	}
}
