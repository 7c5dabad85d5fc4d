/*
 * Adapts a virtual-controller helper to the MastershipBase contract, building the system token
 * from the helper's system ID, path and client ID. RequestMastership first asks the controller at
 * the system URL whether this client already holds the resource. Only when it does not is the
 * request sent through the helper, and such tokens are kept in a locked set. ReleaseMastership
 * releases through the helper exactly the tokens found in that set.
 */
using System;
using System.Collections.Generic;

using ValleTia.RapidServices;
using Interop.LgVCHelper;
using ABB.Robotics.RobotStudio.Stations;
using RobApiWrapper;

namespace ValleTia.Controller
{
    public class SystemAlreadyInUseException : ApplicationException
    {
        public SystemAlreadyInUseException()
        { }

        public SystemAlreadyInUseException(string message)
            : base(message)
        { }
    }

    public class SystemNotCreatedException : Exception
    {
        public SystemNotCreatedException()
        {

        }
    }

    public class RobotWareMissingException : Exception
    {
        public RobotWareMissingException()
        {

        }
    }

    public class LgVcHelperMastership : MastershipBase
    {
        private ILgVCHelper _vcHelper;
        private RsIrc5Controller _ctrl;
        /// <summary>
        /// Tokens whose mastership was requested through the helper rather than already granted;
        /// every access locks the set itself.
        /// </summary>
        private readonly HashSet<MastershipToken> _helperTokens = new HashSet<MastershipToken>();

        public ILgVCHelper VcHelper { get { return _vcHelper; } }

        /// <summary>
        /// vcHelper is required. ctrl may be null, in which case the breakpoint setting reads as
        /// false and writes to it are ignored.
        /// </summary>
        public LgVcHelperMastership(ILgVCHelper vcHelper, RsIrc5Controller ctrl)
        {
            if (vcHelper == null)
                throw new ArgumentNullException("vcHelper");

            _vcHelper = vcHelper;
            _ctrl = ctrl;

            uint clientId = vcHelper.GetClientID();

            system = new SystemToken(vcHelper.SystemID, vcHelper.SystemPath, clientId, this);
        }

        public override MastershipToken RequestMastership(RobMastershipResource resource)
        {
            RobMastershipStatus status = default(RobMastershipStatus);
            RobLoginInfo loginInfo = null;
            bool granted = false;

            RobController controller = new RobController(System.Url);
            controller.GetCurrentMaster(System.ClientId, resource, ref status, ref loginInfo, ref granted);

            if (granted == false)
            {
                // Other client already has mastership, do the request locally
                VcHelper.RequestMastership(resource);
            }
            
            MastershipToken token = new MastershipToken(this, resource, granted);
            // Only ungranted tokens enter the set, so a token that was already granted is never
            // released through the helper.
            if (granted == false)
            {
                lock (_helperTokens) _helperTokens.Add(token);
            }
            return token;
        }

        public override bool CanTakeMastershipAutomatically
        {
            get
            {
                return true;
            }
        }

        public override void ReleaseMastership(MastershipToken mastershipToken)
        {
            if (mastershipToken == null)
                throw new ArgumentNullException("mastershipToken");

            bool requested;
            // Remove returns false for granted tokens and for a token released a second time, so
            // the helper sees at most one release per requested token.
            lock (_helperTokens) requested = _helperTokens.Remove(mastershipToken);

            // Only tokens whose request went through the helper release the resource there.
            if (requested)
                VcHelper.ReleaseMastership(mastershipToken.Resource);
        }

        public override void SetStopAtBreakpoints(bool value)
        {
            if (_ctrl != null)
            {
                _ctrl.StopAtBreakpoints = value;
            }
        }

        public override bool GetStopAtBreakpoints()
        {
            return (_ctrl == null ? false : _ctrl.StopAtBreakpoints);
        }
    }
}
