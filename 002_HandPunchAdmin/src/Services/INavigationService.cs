/*
 * Declares initiate, open and close steps for both the add-new-user form and the hand-template
 * comparison form.
 */
namespace HandPunchAdmin.Services
{
    public interface INavigationService
     {
         void InitiateAddNewUserForm();
         void OpenAddNewUserForm();
         void CloseAddNewUserForm();
         void InitiateHandTemplateComparisonForm();
         void OpenHandTemplateComparisonForm();
         void CloseHandTemplateComparisonForm();
     }
}
