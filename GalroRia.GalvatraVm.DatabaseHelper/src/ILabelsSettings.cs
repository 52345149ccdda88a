/*
 * Gives COM callers read-only access to per-label settings by a short index, plus the number of
 * supported labels and of additional info entries per label. It also lists label titles and saves
 * one label type's settings.
 */
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("16CCE53B-2FB0-46F9-9A42-B61EECB01200")]
    public interface ILabelsSettings
    {
        LabelSettings this[short index] { get; }
        short SupportedLabels { get; }
        short NumberAdditionalInfoPerLabel { get; }

        string[] GetLabelTitles(bool RetrieveEnabledLabelsOnly = false, bool ValidateLicenseID = false);
        bool SaveLabelSettings(short LabelTypeID, bool SaveAdditionalInfoAnswersOnly = false);
    }
}
