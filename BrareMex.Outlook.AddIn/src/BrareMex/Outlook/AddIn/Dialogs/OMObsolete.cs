using System;
using System.Windows.Forms;

namespace BrareMex.Outlook.AddIn.Dialogs
{
    /// <summary>
    /// Vorauswahl des SettingsDialog.
    /// </summary>
    public enum SettingsDialogPreselection
    {
        SettingsDialogPreselectionDefault = 0,
        SettingsDialogPreselectionGeneral = SettingsDialogPreselectionDefault,
        SettingsDialogPreselectionVoiceSettings = 1,
        SettingsDialogPreselectionAddressSettings = 2
    }

}

namespace BrareMex.Outlook.AddIn.Tools
{

    /// <summary>
    /// Die Enumeration definiert alle möglichen Log-Typen für die OMLogger-Klasse.
    /// </summary>
    public enum OMLogType
    {
        LogTypeInformation = 0,
        LogTypeWarning = 1,
        LogTypeError = 2,
        LogTypeSuccess = 3,
    }

    /// <summary>
    /// Der Typ der von der Klasse ermittelten Adresse.
    /// </summary>
    public enum RecipientParserAdrType
    {
        RecipientParserAdrTypeUnknown   = 0,
        RecipientParserAdrTypeFax       = 1,
        RecipientParserAdrTypeSMS       = 2,
        RecipientParserAdrTypeSMTP      = 3
    }
}

namespace Microsoft.Office.Core
{
    /// <summary>
    /// The MsoAppLanguageID enumeration specifies a language in use in the application.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoAppLanguageID")]
    public enum MsoAppLanguageID
    {
        /// <summary>
        /// Install language of the running application.
        /// </summary>
        msoLanguageIDInstall = 1,

        /// <summary>
        /// User interface language of the running application.
        /// </summary>
        msoLanguageIDUI = 2,

        /// <summary>
        /// Help language of the running application.
        /// </summary>
        msoLanguageIDHelp = 3,

        /// <summary>
        /// Executable mode language as reported by the operating system.
        /// </summary>
        msoLanguageIDExeMode = 4,

        /// <summary>
        /// <c>msoLanguageIDUIPrevious</c> are set the user interface language of the product before
        /// the user last changed the language setting in the current product via the
        /// <c>LanguageSettings</c> object.
        ///
        /// The <c>LanguageSettings</c> object can be used to customize the edit and
        /// user interface languages in use by the application.
        /// </summary>
        msoLanguageIDUIPrevious = 5,
    }

    /// <summary>
    /// Represents language settings for the application.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("000C0353-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface LanguageSettings : _IMsoDispObj
    {
        /// <summary>
        /// Gets a language setting for the application.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("LanguageID")]
        [System.Runtime.InteropServices.DispId(1)]
        int this[
            [System.Runtime.InteropServices.In()] MsoAppLanguageID Id] { [System.Runtime.InteropServices.DispId(1)] [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; }
    }

    /// <summary>
    /// This interface sits on top of the IUnknown interface on the RibbonControl COM object.
    ///
    /// You query this interface off of the RibbonControl COM object and can use it to get
    /// properties from the control.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("000C0395-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IRibbonControl
    {
        /// <summary>
        /// Gets the Id of the control.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        string Id
        {
            [System.Runtime.InteropServices.DispId(1)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Gets the context object of the control.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2)]
        object Context
        {
            [System.Runtime.InteropServices.DispId(2)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
    }

    /// <summary>
    /// Interface that the add-in implements on its main COM class.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("000C0396-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IRibbonExtensibility
    {
        /// <summary>
        /// Gets the Ribbon XML to customize the UI.
        /// </summary>
        /// <param name="RibbonID">Specifies the Ribbon ID for which to retrieve the XML.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetCustomUI([System.Runtime.InteropServices.In()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string RibbonID);
    }

    /// <summary>
    /// This interface is given back to a Ribbon extension. It lets extensions trigger a re-callback
    /// to get new Ribbon XML from the Ribbon extension when the current Ribbon XML has changed.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("000C03A7-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IRibbonUI
    {
        /// <summary>
        /// Invalidates the Ribbon, triggering the GetCustomUI callback to be called again. This
        /// tells the application to get fresh Ribbon XML from the Ribbon extension again.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1)]
        void Invalidate();
    }
}

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Handles the NewInspector event that occurs when a new inspector window is opened.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("00062fff-0000-0000-c000-000000000046",
        "Microsoft.Office.Interop.Outlook.InspectorsEvents_NewInspectorEventHandler")]
    public delegate void
        InspectorsEvents_NewInspectorEventHandler(
        [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Inspector Inspector);
}
