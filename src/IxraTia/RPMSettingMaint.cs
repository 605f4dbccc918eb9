/*
 * Defines a graph that edits RPMSetting records with save, cancel, insert, delete and paging
 * actions, plus a Ping Server button that tests the current setting. The button passes the current
 * record to a helper. A non-success HTTP status or a thrown exception becomes detail text, and the
 * outcome is shown in a dialog.
 */
using System;
using System.Net.Http;
using System.Text;
using PX.Data;
using IxraTia.Common;
using IxraTia.DACs;

namespace IxraTia
{
    public class RPMSettingMaint : PXGraph<RPMSettingMaint>
    {
        public PXSelect<RPMSetting> RPMSettings;
        public PXSave<RPMSetting> Save;
        public PXCancel<RPMSetting> Cancel;
        public PXInsert<RPMSetting> Add;
        public PXDelete<RPMSetting> Delete;
        public PXPrevious<RPMSetting> Previous;
        public PXNext<RPMSetting> Next;

        public PXAction<RPMSetting> RPMPingSQLService;
        [PXUIField(DisplayName = "Ping Server", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual System.Collections.IEnumerable rPMPingSQLService(PXAdapter adapter)
        {
            StringBuilder sb = new StringBuilder();

            RPMSetting current = RPMSettings.Current;
            // The result stays Failed unless a success status code comes back.
            string strResultMessage = "Failed";
            try
            {
                HttpResponseMessage response = RPMWebServicesHelper.PingService(current);

                if (!response.IsSuccessStatusCode)
                {
                    // Blocks on the response body so the helper's JSON error text can be appended
                    // before the dialog opens.
                    string strErrorMessage = response.Content.ReadAsStringAsync().Result;
                    sb.AppendLine(RPMFormHelper.HandleJsonError(strErrorMessage));
                }
                else
                {
                    strResultMessage = "Success";
                }
            }

            catch (Exception ex)
            {
                strResultMessage = "Failed";
                sb.AppendLine(ex.Message);
                // When there is no inner exception, only an empty line is added.
                sb.AppendLine(ex.InnerException?.Message ?? string.Empty);
            }

            RPMSettings.Ask(strResultMessage, sb.ToString(), MessageButtons.OK, MessageIcon.None, true);

            return adapter.Get();
        }
    }
}
