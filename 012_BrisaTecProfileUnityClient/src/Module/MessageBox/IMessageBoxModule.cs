/*
 * Declares logon over message box entries and a Show for one message; MessageBox is qualified
 * because alone it resolves to this namespace.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module.MessageBox
{
    internal interface IMessageBoxModule
    {
        void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.MessageBox> messageBoxes);
    }

    internal interface IMessageBoxShow
    {
        void Show(BrisaTec.ProfileUnity.Client.Common.Model.MessageBox message);
    }
}
