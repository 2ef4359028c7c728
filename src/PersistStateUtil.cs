/*
 * Bridges two persistence interfaces: objects implementing IPersistStateDN receive the integer
 * flag directly and supply the result code. Objects implementing only IPersistState receive the
 * flag reduced to a boolean. Objects implementing neither are skipped, and the incoming result is
 * returned unchanged.
 */
using Lornevia.CommonAndInterfaces.Interop.PersistState;

namespace Lornevia.CommonAndInterfaces.Utility
{
    public static class PersistStateUtil
    {
        public static int SavePersistState(object pUnkStateContext, object persistStateObject, int persistStateFlag, object pIUnkClientsEnum, int result)
        {
            IPersistStateDN persistStateDN = persistStateObject as IPersistStateDN;
            if (persistStateDN != null)
                persistStateDN.SaveState_r(pUnkStateContext, persistStateFlag, pIUnkClientsEnum, out result);
            else
            {
                IPersistState persistState = persistStateObject as IPersistState;
                if (persistState != null)
                {
                    // True when either bit of mask 6 is set: flag 2 or 4 gives true, flag 1 gives
                    // false.
                    bool leavePropertiesAndFlags = (6 & persistStateFlag) != 0 ? true : false;
                    persistState.SaveState(pUnkStateContext, leavePropertiesAndFlags, pIUnkClientsEnum);
                }
            }
            // Only the IPersistStateDN path overwrites result; otherwise the caller's value comes
            // back.
            return result;
        }

        public static int LoadPersistState(object pUnkStateContext, object persistStateObject, int persistStateFlag, object pIUnkClientsEnum, int result)
        {
            IPersistStateDN persistStateDN = persistStateObject as IPersistStateDN;
            if (persistStateDN != null)
                persistStateDN.LoadState_r(pUnkStateContext, persistStateFlag, pIUnkClientsEnum, out result);
            else
            {
                IPersistState persistState = persistStateObject as IPersistState;
                if (persistState != null)
                {
                    // Same reduction as in SavePersistState.
                    bool leavePropertiesAndFlags = (6 & persistStateFlag) != 0 ? true : false;
                    persistState.LoadState(pUnkStateContext, leavePropertiesAndFlags, pIUnkClientsEnum);
                }
            }
            return result;
        }
    }
}
