// Stand-in for the task sequence engine's progress UI type library (ProgressUILib), a host's
// interop assembly that no registry serves. It holds only the members that TsProgressUI
// implements for the engine, with the signatures TsProgressUI writes. On Windows the interop
// assembly made from the engine's own type library takes its place.
namespace ProgressUILib
{
    /// <summary>
    /// The calls the task sequence engine makes on its progress UI.
    /// </summary>
    public interface IProgressUI
    {
        void ShowTSProgress(string pszOrgName, string pszTaskSequenceName, string pszCustomTitle, string pszCurrentAction, uint uStep, uint uMaxStep);

        void ShowActionProgress(string pszOrgName, string pszTaskSequenceName, string pszCustomTitle, string pszCurrentAction, uint uStep, uint uMaxStep, string pszActionExecInfo, uint uActionExecStep, uint uActionExecMaxStep);

        void CloseProgressDialog();

        void ShowErrorDialog(string pszOrgName, string pszTaskSequenceName, string pszCustomTitle, string pszErrorMessage, uint uErrorCode, uint uTimeoutInSeconds, int bWillReboot, string pszTaskSequenceStepName);

        void ShowSwapMediaDialog(string pszTaskSequenceName, uint uMediaNumber);

        void ShowRebootDialog(string pszOrgName, string pszTaskSequenceName, string pszCustomTitle, string pszRebootMessage, uint uTimeoutInSeconds);

        void ShowMessage(string pszText, string pszCaption, uint uType);

        void ShowMessageEx(string pszText, string pszCaption, uint uType, out int pResult);

        void ShowTSProgressComplete(string pszOrgName, string pszTaskSequenceName, string pszCustomTitle, string pszCurrentAction, uint uStep, uint uMaxStep);

        void ShowTSDetailedProgress(string pszOrgName, string pszTaskSequenceName, string pszCustomTitle, string pszCurrentAction, uint uStep, uint uMaxStep, uint uLevel);

        void ShowTSDetailedProgressComplete(string pszOrgName, string pszTaskSequenceName, string pszCustomTitle, string pszCurrentAction, uint uStep, uint uMaxStep, uint uLevel);

        void ShowActionDetailedProgress(string pszOrgName, string pszTaskSequenceName, string pszCustomTitle, string pszCurrentAction, uint uStep, uint uMaxStep, string pszActionExecInfo, uint uActionExecStep, uint uActionExecMaxStep, uint uLevel);
    }
}
