/*
 * Marks an OPC UA variable as historized and attaches a HistoricalDataConfiguration child node
 * that holds interval and aggregate settings copied from a settings object. The aggregate part is
 * also stored in a shared collection keyed by the variable's NodeId string, under Lock, so other
 * node manager code can find it per variable.
 */
using Opc.Ua;
using AccessLevels = Opc.Ua.AccessLevels;
using Opc.Ua.Server;
using System.Threading;
using UFUAModel;
using System.Security;

namespace JalvoVo
{
    public partial class UANodeManager : CustomNodeManager2
    {
		private void ConfigureHistorian(UFUAHistorianSettings setting, BaseDataVariableState variable)
		{
			HistoricalDataConfigurationState variableAggregateState;

			//Set the variable to historizing
			variable.MinimumSamplingInterval = -1; //the best effort of the source is required.
			variable.Historizing = true;
			// OR-ing keeps any read or write bits already set, adding only the history bits.
			variable.AccessLevel |= AccessLevels.HistoryReadOrWrite; //historizing
			variable.UserAccessLevel |= AccessLevels.HistoryReadOrWrite; //historizing

			//Create HistoryConfiguration object for variable:
			//the "AggregateConfiguration" property contains information used to calculate aggregate data such as averages.
			variableAggregateState = new HistoricalDataConfigurationState(variable);
			// The optional interval properties are created before Create so that they are
			// initialized along with the mandatory children.
			variableAggregateState.MaxTimeInterval = new PropertyState<double>(variableAggregateState);
			variableAggregateState.MinTimeInterval = new PropertyState<double>(variableAggregateState);
			variableAggregateState.Create(SystemContext, null, Opc.Ua.BrowseNames.AggregateConfiguration, null, true);
			variableAggregateState.SymbolicName = Opc.Ua.BrowseNames.AggregateConfiguration;
			variableAggregateState.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasHistoricalConfiguration;

			//Setting Hist config
			variableAggregateState.MinTimeInterval.Value = setting.MinTimeInterval.TotalMilliseconds;
			variableAggregateState.MaxTimeInterval.Value = setting.MaxTimeInterval.TotalMilliseconds;
			variableAggregateState.Stepped.Value = setting.Stepped;
			variableAggregateState.AggregateConfiguration.PercentDataGood.Value = setting.PercentDataGood;
			variableAggregateState.AggregateConfiguration.PercentDataBad.Value = setting.PercentDataBad;
			variableAggregateState.AggregateConfiguration.UseSlopedExtrapolation.Value = setting.UseSlopedExtrapolation;
			variableAggregateState.AggregateConfiguration.TreatUncertainAsBad.Value = setting.TreatUncertainAsBad;


			// Lock serializes this insert with other threads using the shared collection.
			lock (Lock)
			{
				aggregateConfigStates.Add((variable.NodeId).ToString(), variableAggregateState.AggregateConfiguration);
			}


			// The child links to the variable through the HasHistoricalConfiguration reference
			// type set above.
			variable.AddChild(variableAggregateState);
		}
    }
}
