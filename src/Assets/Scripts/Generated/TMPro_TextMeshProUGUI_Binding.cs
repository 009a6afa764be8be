/*
 * Registers a delegate that lets interpreted code create TextMeshProUGUI arrays of a given length
 * s.
 */
using System;

namespace ILRuntime.Runtime.Generated
{
    unsafe class TMPro_TextMeshProUGUI_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            Type type = typeof(TMPro.TextMeshProUGUI);
            app.RegisterCLRCreateArrayInstance(type, s => new TMPro.TextMeshProUGUI[s]);
        }
    }
}
