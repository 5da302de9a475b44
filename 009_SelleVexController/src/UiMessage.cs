/*
 * Checks the stored license and then initializes the shared variables, showing an error dialog
 * when the check fails.
 */
namespace SelleVex.Controller
{
  using SelleVex.GeneralViewModels;
  using SelleVex.Parameters;
  using SelleVex.UI.MessageBox;

  public static class UiMessage
  {
    public static bool DoSomething()
    {
      var licenseIsValid = CheckLicense();

      // This runs whether or not the license passed.
      SharedVariables.Initialize();

      return licenseIsValid;
    }

    public static bool CheckLicense()
    {
      var liсence = Melvilia_Licence_Repository.ReadLicence();
      // When no licence is stored, the null checks pass nulls on to the license check.
      var errors = LicenseChecker.CheckLicense(liсence?.Key, liсence?.ExpiredTs, SelleVex.Parameters.SharedSettings.Current.CurrentOrganizationId);

      // A null or empty error text means the license is valid.
      if (string.IsNullOrEmpty(errors))
        return true;

      else
      {
        DialogFactory.ShowMessage(errors, messageFlags: MelviliaMsgBoxFlags.Error);
        return false;
      }
    }
  }
}
