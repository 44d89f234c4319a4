// The Invoke bodies of the closures declared in GoogleSearchConsoleActions.cs.
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.GoogleApi.GoogleSearchConsole;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class GoogleSearchConsoleActions
{
    partial class ImportGoogleSearchConsoleState
    {
        /// <summary>
        /// Loads the site's rows for the date range and the chosen dimensions through a driver on the
        /// connector; the fields go to ToActionResult once they arrive.
        /// </summary>
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
        {
            var driver = new GoogleSearchConsoleCommandDriver(Connector);
            string siteUrl = Action.SiteUrl.GetTextValue(Parameters, Metadata);
            TaskAwaiter<Field[]> awaiter = driver.GetData(siteUrl, Start, End, Action.Dimensions.ToArray(), Token).GetAwaiter();
            return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter, new ImportGoogleSearchConsoleFieldsHolder(Action, awaiter));
        }
    }

    partial class ImportGoogleSearchConsoleFieldsHolder
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
        {
            return ToActionResult(Action, Awaiter.GetResult());
        }
    }
}
