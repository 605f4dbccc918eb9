/*
 * Holds user-facing text for RPM settings, diagnostics, exports, auditing sync queues, warnings
 * and event tracking as string constants grouped by section. Because each is const, its value is
 * compiled into every caller, so changing a message means rebuilding the code that uses it.
 */
using PX.Common;

namespace IxraTia.Constants
{
  /// <summary>
  /// PXLocalizable lets the Acumatica framework collect these constants for translation, so
  /// messages should stay literal constants here rather than be built at run time.
  /// </summary>
  [PXLocalizable]
  public static class RPMMessages
  {

    //RPMDiagnostics
    public const string REQUEST_STATUS_SUCCESS = "Success";
    /// <summary>
    /// Paired with the success value as the two status strings in the diagnostics group.
    /// </summary>
    public const string REQUEST_STATUS_FAILED = "Failed";

    //Settings
    public const string CUSTOMER_PRICE_CLASS_REQUIRED = "When using Static pricing with RPM, a Customer Price Class is required.";
    public const string NO_PRICE_RETURNED = "RPM was unable to find a price with the values inputted";

    public const string DIAGNOSTICS_UNAVAILABLE = "Diagnostics are not available for the line selected.";

    /// <summary>
    /// The three literals are joined with + at compile time, so the result is still one constant;
    /// any spacing between the sentences has to live inside the literals.
    /// </summary>
    public const string BREAKING_ADJUSTMENTS_LINK = "Editing a Price Adjustment will NOT recalculate other adjustment amounts that are dependent on this one." +
                                                    "Also, Diagnostics will not reflect any changes you make here." +
                                                    "Do you want to continue?";

    //Exception Messages
    public const string ERR_WEB_SERVICE_FAILED = "Web Services failed. Please contact support at support@vendor-helpdesk.example";
    public const string ERR_BATCH_AMOUNT_NEGATIVE = "A Batch cannot be processed if the total is negative. Perhaps change the Debit / Credit Action.";
    public const string ERR_CONFIGURE_SETTINGS = "Please configure your Company ID and the Web Service URL on the RPM Settings before exporting.";

    //Advanced Auditing Errors
    public const string ERR_DISASSOCIATE_BEFORE_DELETE = "Please Disassociate or remove any Associated Line Adjustments before deleting";
    /// <summary>
    /// None of the sync queue messages take format arguments, so they cannot name the record or
    /// subscriber involved.
    /// </summary>
    public const string ERR_SYNC_QUEUE_NO_RECORD_ID = "A Sync Queue was Created without a Record ID.";
    public const string ERR_SYNC_QUEUE_NO_ENTITY_TYPE_ON_SUBSCRIBER = "Currently, if you are using a Custom Entity you must set the Sync Set Entity Type ID as the To of the Business Event Custom Subscriber Template.";
    public const string ERR_SYNC_QUEUE_CUSTOM_ENTITY_NO_VALUE = "When usign a Custom Entity, add the Sync Set Entity ID to the body of the subscriber.";
    public const string ERR_SYNC_QUEUE_BAD_BIZ_EVENT_NAME = "The name of the Business Event Subscriber does not match any predefined names. If using Custom Entity, be sure to set the Subscriber's Subject as the Name of the Entity, and the To field as the matching Sync Set Entity ID.";

    //Warnings
    public const string WRN_REMOVE_BATCH_NBR = "This will remove the BatchRefNbr from the Adjustment Lines currently in this batch.";


    public const string INFO_CLICK_TO_RECALC_SO = "For Service Orders, please push the 'Recalculate Prices - RPM' button at the top to retrieve prices from RPM.";

    /// <summary>
    /// A composite format string whose first placeholder takes the old value and second the new
    /// one; string.Format with 5 and 7 gives "Value Changed from 5 to 7".
    /// </summary>
    public const string VALUES_HAVE_CHANGED = "Value Changed from {0} to {1}";

    public const string CustomNotification = "RPM Custom Notification";
    /// <summary>
    /// Holds different text from the constant above, so the two notification names can be told
    /// apart.
    /// </summary>
    public const string CreateCustomNotification = "Advanced Auditing Custom Notification";

    //trackevent constants
    public const string WARNING = "Warning";
    /// <summary>
    /// Forms a severity label pair with WARNING.
    /// </summary>
    public const string ERROR = "Error";
  }
}
