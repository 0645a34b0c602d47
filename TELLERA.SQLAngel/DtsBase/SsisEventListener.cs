/*
 * Receives SSIS events while a package loads and forwards each error to a caller-supplied writer
 * as one line with source, subcomponent and description; other events keep the DefaultEvents
 * behavior.
 */
using System;
using Microsoft.SqlServer.Dts.Runtime;

namespace TELLERA.SQLAngel.DtsBase
{
    internal class SsisEventListener : DefaultEvents
    {
        private readonly Action<string> _writeAction;

        internal SsisEventListener(Action<string> writeAction)
        {
            _writeAction = writeAction;
        }

        public override bool OnError(DtsObject source, int errorCode, string subComponent, string description, string helpFile, int helpContext, string idofInterfaceWithError)
        {
            _writeAction.Invoke(string.Format("Error in {0}/{1} : {2}", source, subComponent, description));

            return false;
        }
    }
}
