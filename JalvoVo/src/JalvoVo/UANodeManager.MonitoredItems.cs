/*
 * Keeps, for each node, the sampling interval requested by each monitored item and a count of
 * items, so the node manager can pass the fastest requested rate to the node's communication
 * drivers and the alarm panel. The create, modify and delete handlers each update a shared Reading
 * under a lock on metricsByNode. Each takes the minimum interval across the node's items, or the
 * configured default when none remain, and compares it with the previously stored value. When the
 * rate changes, or a create brings the count to one, or the count is zero after a modify or
 * delete, they pass one ChangeRecord per driver to EnqueueChange. EnqueueChange starts a worker
 * thread on first use and wakes it. ReviseAggregateFilter sets the aggregate processing interval
 * and start time from the node's historian configuration.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DataLoggerModel;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using EventQueueModels;
using Measurements;
using Opc.Ua;
using Opc.Ua.Server;
using UFInterfaces;
using DorsaNex;
using AlriRex;
using UFUAHistorianModel;
using Enum = System.Enum;
using Node = Opc.Ua.Node;

namespace JalvoVo
{
  /// <summary>
  /// UA Node Manager will create and update node, and process the comming requests from clients.
  /// </summary>
  public partial class UANodeManager : CustomNodeManager2
  {

    #region Implementation

    /// <summary>
    /// Increment MonitoredItems that monitor the same node.
    /// </summary>
    protected override void OnMonitoredItemCreated(ServerSystemContext context, NodeHandle handle,
                                                   MonitoredItem monitoredItem)
    {
      // Only NodeState nodes are tracked; any other handle is ignored without touching counts,
      // drivers or alarms.
      if (!(handle.Node is NodeState node))
      {
        return;
      }

      double previousInterval;
      double samplingInterval;
      uint itemCount;
      lock (metricsByNode)
      {
        if (!metricsByNode.ContainsKey(node.NodeId))
        {
          // The new entry's Value is this item's interval, so on a first create the previous and
          // new rates match and only the itemCount == 1 test below sends the drivers their first
          // notice.
          metricsByNode[node.NodeId] =
              new Reading { ItemCount = 0, Value = monitoredItem.SamplingInterval, ValuesByIndex = new Dictionary<int, double>() };
        }

        // Intervals are keyed by the monitored item id cast to int; a repeated id overwrites its
        // interval instead of adding another.
        if (!metricsByNode[node.NodeId].ValuesByIndex
                                       .ContainsKey((int)monitoredItem.Id))
        {
          metricsByNode[node.NodeId].ValuesByIndex
                                    .Add((int)monitoredItem.Id, monitoredItem.SamplingInterval);
        }
        else
        {
          metricsByNode[node.NodeId].ValuesByIndex[(int)monitoredItem.Id] =
              monitoredItem.SamplingInterval;
        }

        var entity = metricsByNode[node.NodeId];
        previousInterval = entity.Value;
        // The count rises on every create, even when the id was already present, so ItemCount can
        // differ from ValuesByIndex.Count.
        itemCount = ++entity.ItemCount;
        if ((entity.ValuesByIndex.Count) > 0)
        {
          // The fastest requested rate wins: items at 1000 ms and 250 ms give 250 ms.
          samplingInterval = entity.ValuesByIndex.Values.Min();
        }
        else
        {
          samplingInterval = server.UFUAConfiguration.DefaultDataIOSamplingInterval;
        }

        entity.Value = samplingInterval;
        metricsByNode[node.NodeId] = entity;
      }

      IList<ICommunicationDriver> driverList = GetDrivers(handle.Node);
      // Drivers hear on the first item or when the minimum moves; a second item at 250 ms added to
      // one at 1000 ms changes the rate from 1000 to 250 and triggers a new notice.
      if (driverList != null && driverList.Count > 0 &&
          (itemCount == 1 || previousInterval != samplingInterval))
      {
        foreach (var driver in driverList)
        {
          // After a create itemCount is at least one here, so BoolOpen is true for every driver.
          EnqueueChange(new ChangeRecord
          {
            Driver = driver, 
            NodeId = node.NodeId,
            SamplingInterval = samplingInterval,
            BoolOpen = itemCount > 0,
            LastUpdateTime = DateTime.UtcNow
          });
        }
      }

      // The alarm panel is optional; drivers have already been notified whether or not it exists.
      if (alarmPanel == null)
      {
        return;
      }

      if (itemCount > 0)
      {
        alarmPanel.UpdateSubscription(base.SystemContext, node, samplingInterval);
      }
      else
      {
        alarmPanel.RemoveSubscription(base.SystemContext, node);
      }
    }

    private void EnqueueChange(ChangeRecord nodeVariableItemInfo)
    {
      // Creation of the queue, signal and thread, and every enqueue, happen under the same lock,
      // so only one worker thread is started.
      lock (Lock)
      {
        if (eventThread == null)
        {
          pendingChanges = new Queue<ChangeRecord>();
          pendingChangesSignal = new ManualResetEvent(false);
          // The worker runs ProcessPendingMonitoredItems, which this method feeds through
          // pendingChanges and wakes through pendingChangesSignal.
          eventThread = new Thread(ProcessPendingMonitoredItems);
          eventThread.Start();
        }

        pendingChanges.Enqueue(nodeVariableItemInfo);
        // A ManualResetEvent stays set once set, so several enqueues made before the worker wakes
        // still leave a single set signal.
        pendingChangesSignal.Set();
      }
    }


    /// <summary>
    /// OnUpdateMonitoredItem
    /// </summary>
    protected override void OnMonitoredItemModified(ServerSystemContext context, NodeHandle handle,
                                                    MonitoredItem monitoredItem)
    {
      if (!(handle.Node is NodeState node))
      {
        return;
      }

      double previousInterval;
      double samplingInterval;
      uint itemCount;
      lock (metricsByNode)
      {
        if (!metricsByNode.ContainsKey(node.NodeId))
        {
          // A modify for an unknown node creates an entry with ItemCount 0, so drivers get
          // BoolOpen false and the alarm subscription is removed.
          metricsByNode[node.NodeId] =
              new Reading { ItemCount = 0, Value = monitoredItem.SamplingInterval, ValuesByIndex = new Dictionary<int, double>() };
        }

        if (!metricsByNode[node.NodeId].ValuesByIndex
                                       .ContainsKey((int)monitoredItem.Id))
        {
          metricsByNode[node.NodeId].ValuesByIndex
                                    .Add((int)monitoredItem.Id, monitoredItem.SamplingInterval);
        }
        else
        {
          metricsByNode[node.NodeId].ValuesByIndex[(int)monitoredItem.Id] =
              monitoredItem.SamplingInterval;
        }

        var entity = metricsByNode[node.NodeId];
        previousInterval = entity.Value;
        // A modify updates the interval but leaves the item count unchanged.
        itemCount = entity.ItemCount;
        if ((entity.ValuesByIndex.Count) > 0)
        {
          samplingInterval = entity.ValuesByIndex.Values.Min();
        }
        else
        {
          samplingInterval = server.UFUAConfiguration.DefaultDataIOSamplingInterval;
        }

        entity.Value = samplingInterval;
        metricsByNode[node.NodeId] = entity;
      }

      IList<ICommunicationDriver> driverList = GetDrivers(handle.Node);
      // Unlike create, a zero count triggers the notice here, telling drivers the node has no
      // counted items.
      if (driverList != null && driverList.Count > 0 &&
          (itemCount == 0 || previousInterval != samplingInterval))
      {
        foreach (var driver in driverList)
        {
          EnqueueChange(new ChangeRecord { Driver = driver, NodeId = node.NodeId, SamplingInterval = samplingInterval, BoolOpen = itemCount > 0, LastUpdateTime = DateTime.UtcNow });
        }
      }

      if (alarmPanel == null)
      {
        return;
      }

      if (itemCount > 0)
      {
        alarmPanel.UpdateSubscription(base.SystemContext, node, samplingInterval);
      }
      else
      {
        alarmPanel.RemoveSubscription(base.SystemContext, node);
      }
    }

    /// <summary>
    /// OnDeleteMonitoredItem
    /// </summary>
    protected override void OnMonitoredItemDeleted(ServerSystemContext context, NodeHandle handle,
                                                   MonitoredItem monitoredItem)
    {
      if (!(handle.Node is NodeState node))
      {
        return;
      }

      double previousInterval;
      double samplingInterval;
      uint itemCount;
      lock (metricsByNode)
      {
        // The deleted item's interval is dropped so the minimum is recomputed from the items that
        // remain.
        if (metricsByNode.ContainsKey(node.NodeId))
        {
          metricsByNode[node.NodeId].ValuesByIndex
                                    .Remove((int)monitoredItem.Id);
        }
        else
        {
          metricsByNode[node.NodeId] =
              new Reading { ItemCount = 0, Value = monitoredItem.SamplingInterval, ValuesByIndex = new Dictionary<int, double>() };
        }

        var entity = metricsByNode[node.NodeId];
        previousInterval = entity.Value;
        itemCount = entity.ItemCount;
        // The guard keeps the unsigned count from wrapping past zero when deletes outnumber
        // creates.
        if (itemCount > 0)
        {
          itemCount = --entity.ItemCount;
        }

        if ((entity.ValuesByIndex.Count) > 0)
        {
          samplingInterval = entity.ValuesByIndex.Values.Min();
        }
        else
        {
          // With no items left the configured default is used, so deleting the only 250 ms item
          // reports the default rate.
          samplingInterval = server.UFUAConfiguration.DefaultDataIOSamplingInterval;
        }

        entity.Value = samplingInterval;
        metricsByNode[node.NodeId] = entity;
      }

      IList<ICommunicationDriver> driverList = GetDrivers(handle.Node);
      // Deleting the last item sends BoolOpen false to each driver; otherwise drivers hear only if
      // the minimum moved, for example from 250 to 1000 ms when the 250 ms item of a 250/1000 pair
      // is deleted.
      if (driverList != null && driverList.Count > 0 &&
          (itemCount == 0 || previousInterval != samplingInterval))
      {
        foreach (var driver in driverList)
        {
          EnqueueChange(new ChangeRecord { Driver = driver, NodeId = node.NodeId, SamplingInterval = samplingInterval, BoolOpen = itemCount > 0, LastUpdateTime = DateTime.UtcNow });
        }
      }

      if (alarmPanel == null)
      {
        return;
      }

      if (itemCount > 0)
      {
        alarmPanel.UpdateSubscription(base.SystemContext, node, samplingInterval);
      }
      else
      {
        alarmPanel.RemoveSubscription(base.SystemContext, node);
      }
    }

    /// <summary>
    /// Revises the aggregate filter to reflect the capabilities of the node manager for the specified aggregate.
    /// </summary>
    protected override StatusCode ReviseAggregateFilter(ServerSystemContext context,
                                                        NodeHandle handle,
                                                        double samplingInterval,
                                                        uint queueSize,
                                                        ServerAggregateFilter filterToUse)
    {
      UFUAHistorianLogEntity nodeAggregateConfiguration;

      // The processing interval is raised to at least the sampling interval before the historian
      // check.
      if (filterToUse.ProcessingInterval < samplingInterval)
      {
        filterToUse.ProcessingInterval = samplingInterval;
      }

      if (!historianEntities.ContainsKey(handle.NodeId))
      {
        // Nodes without a historian log entry cannot serve aggregates.
        return StatusCodes.BadAggregateInvalidInputs;
      }

      // determine the minimum processing interval that is supported by the 
      // aggregate data source.
      nodeAggregateConfiguration = historianEntities[handle.NodeId];

      // Requested 500 ms with a 1000 ms sampling interval and a 5 s minimum ends at 5000 ms.
      if (filterToUse.ProcessingInterval < nodeAggregateConfiguration.MinTimeInterval.TotalMilliseconds)
      {
        filterToUse.ProcessingInterval = nodeAggregateConfiguration.MinTimeInterval.TotalMilliseconds;
      }

      DateTime newStartTime = filterToUse.StartTime;

      // The start moves forward one processing interval at a time until queueSize intervals after
      // it reach now; with queueSize 10 and 1000 ms, a start one hour back ends about 10 s ago.
      while (newStartTime.AddMilliseconds(queueSize * filterToUse.ProcessingInterval) < DateTime.UtcNow)
      {
        // set new start time.
        filterToUse.StartTime = newStartTime.AddMilliseconds(filterToUse.ProcessingInterval);
        newStartTime = filterToUse.StartTime;
      }

      // Whether values are treated as stepped comes from the historian entry, not from the client.
      filterToUse.Stepped = nodeAggregateConfiguration.Stepped;

      // check aggregate configuration.
      AggregateConfiguration configuration = filterToUse.AggregateConfiguration;
      // The filter's aggregate configuration is handed, with the historian entry, to
      // ApplyAggregateConfiguration before success is returned.
      ApplyAggregateConfiguration(context, nodeAggregateConfiguration, configuration);

      return StatusCodes.Good;
    }

    #endregion Implementation
  }
}
