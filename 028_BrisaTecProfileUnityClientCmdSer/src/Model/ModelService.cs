/*
 * Gives callers command-line jobs in this service's model type, while storage goes through the
 * data-access service in the Common type. Each read and each save converts through the model
 * mapper. The change event is relayed: the first subscriber hooks this class onto the data-access
 * event, and removing the last subscriber unhooks it. While nobody listens, the data-access
 * service holds no handler pointing back at this object.
 */
using BrisaTec.ProfileUnity.Client.CmdService.DataAccess;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.CmdService.Model
{
    internal class ModelService : IModelService
    {
        private readonly IDataAccessService _dataAccessService;
        private readonly ILogManager _logManager;
        private readonly IModelMapper _modelMapper;

        public ModelService(IDataAccessService dataAccessService, IModelMapper modelMapper, ILogManager logManager)
        {
            _dataAccessService = dataAccessService;
            _modelMapper = modelMapper;
            _logManager = logManager;
        }

        public event EventHandler CommandLineJobsChanged
        {
            add
            {
                // Checking before adding attaches the forwarder only once, however many
                // subscribers join.
                if (_commandLineJobsChanged == null)
                {
                    _dataAccessService.CommandLineJobsChanged += CommandLineJobsChangedInvoke;
                }
                _commandLineJobsChanged += value;
            }
            remove
            {
                _commandLineJobsChanged -= value;
                if (_commandLineJobsChanged == null)
                {
                    _dataAccessService.CommandLineJobsChanged -= CommandLineJobsChangedInvoke;
                }
            }
        }

        private EventHandler _commandLineJobsChanged;

        public List<CommandLineJob> GetCommandLineJobs()
        {
            return _modelMapper.Map(_dataAccessService.GetCommandLineJobs());
        }

        public void SaveCommandLineJobs(List<CommandLineJob> model)
        {
            var ccjModel = _modelMapper.Map(model);
            _dataAccessService.SaveCommandLineJobs(ccjModel);
        }

        private void CommandLineJobsChangedInvoke(Object sender, EventArgs args)
        {
            // Passes the original sender through, so handlers see the data-access service as the
            // sender, not this object.
            _commandLineJobsChanged?.Invoke(sender, args);
        }
    }
}
