/*
 * Runs the EC2 image-listing and instance lifecycle activities, each through the same sequence. A
 * runtime casts its binder, gets settings from EC2RunTime.GetEC2Client, connects a new EC2Client
 * and performs one EC2 call inside ThreadExecution.Execute. An abort is rethrown unchanged, while
 * any other exception goes to GetEC2Error, which always throws. So results are written only after
 * a successful call. Every runtime except reboot turns its results into dataset rows when the
 * binder gives a dataset name, and progress moves from 30 to RESULTCREATED.
 */
using System;
using System.Collections.Generic;
using Amazon;
using Amazon.EC2.Model;
using BelveNex.Plugins.Amazon.Activities.EC2;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.EC2;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.Amazon;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(ListImagesActivity))]
    public class ListImagesRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
			ListImagesBinder _binder = (ListImagesBinder)args.Binder;
            // The binder's Mode decides whether a stored session or the binder's own credentials
            // are used.
            EC2ConfigConstruct config = GetEC2Client(_binder);

            this.Progress = 30;
            EC2Client conn = new EC2Client();
            // The client belongs to this execution only; the settings behind it may come from a
            // shared session.
            conn.ConnectToAmazon(config);

            // An empty or null name here skips the dataset step further down.
            string datasetName = _binder.RDataset;
            string imageIDs = _binder.ImageID;
            string executableBy = _binder.ExecutableBy;
            string owner = _binder.Owner;

            Log(R.ActivityRunningEC2ListImages, datasetName);

            List<EC2ImageConstruct> images = null;
            try
            {
                // The call runs under ThreadExecution.Execute with this runtime passed in. Its
                // result reaches the local list through the captured variable.
                ThreadExecution.Execute(delegate
                {
                    images = conn.ListImages(imageIDs, executableBy, owner);
                }, this);
            }
			catch (AmAbortException)
			{
				throw;
			}
			catch (Exception ex)
            {
                // Listing names no single resource, so the ErrorArgs stays empty. Because
                // GetEC2Error always throws, control never continues past this block after a
                // failure.
                ErrorArgs arg = new ErrorArgs();
                GetEC2Error(ex, arg);
            }

            if (!string.IsNullOrEmpty(datasetName))
            {
                // Column order must match the 16 values passed to CreateRow below. Adding a field
                // means adding it at the same position in both lists.
                DataSet dataset = new DataSet("Architecture", "Description", "ImageLocation", "ImageOwnerAlias", "ImageState", "ImageType", "KernelId", "Name", "OwnerId", "Platform", "ProductCode", "RamdiskId", "RootDeviceName", "RootDeviceType", "StateReason", "Visibility");
                // A null or empty result still produces the dataset, with its columns but no rows.
                if (images != null && images.Count > 0)
                {
                    foreach (EC2ImageConstruct imageConstruct in images)
                        dataset.Rows.Add(dataset.CreateRow(imageConstruct.Architecture
                       , imageConstruct.Description
                       , imageConstruct.ImageLocation
                       , imageConstruct.ImageOwnerAlias
                       , imageConstruct.ImageState
                       , imageConstruct.ImageType
                       , imageConstruct.KernelId
                       , imageConstruct.Name
                       , imageConstruct.OwnerId
                       , imageConstruct.Platform
                       , imageConstruct.ProductCode
                       , imageConstruct.RamdiskId
                       , imageConstruct.RootDeviceName
                       , imageConstruct.RootDeviceType
                       , imageConstruct.StateReason
                       , imageConstruct.Visibility
                        ));
                }

                CreateDataset(datasetName, dataset);
            }
            // Reached only after a successful call, whether or not a dataset was written.
            this.Progress = ProgressValue.RESULTCREATED;
        }
    }

    [ActivityRuntime(Executes = typeof(LaunchInstanceActivity))]
    public class LaunchInstanceRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
			LaunchInstanceBinder _binder = (LaunchInstanceBinder)args.Binder;
            // Same connection steps as the listing runtime; only the request and the result layout
            // differ.
            EC2ConfigConstruct config = GetEC2Client(_binder);

            this.Progress = 30;
            EC2Client conn = new EC2Client();
            conn.ConnectToAmazon(config);
            
            string datasetName = _binder.Dataset;
            string imageID = _binder.RImageIDParameter;
            // Starts at one instance. The binder's numeric value replaces this only when its text
            // form differs from "1".
            int numOfInstance = 1;
            string instanceType = _binder.RInstanceTypeParameter;
            string securityGroup = _binder.RSecurityGroup;
            string keyPairName = _binder.RKeyPairName;
            string availabilityZone = _binder.RAvailabilityZone;
            string kernelID = _binder.KernalID;
            string ramDiskID = _binder.RAMDiskID;
            string userData = _binder.UserData;
            bool enableMonitoring = _binder.IsEnable;

            Log(R.ActivityRunningEC2Launch, datasetName);
            
            EC2RunInstancesRequestConstruct request = new EC2RunInstancesRequestConstruct();
            request.ImageId = imageID;
            // Compares the raw text with "1". Text "1" keeps the default, while any other text,
            // such as "3" or " 1", takes RNumberInstance instead.
            if (!_binder.NumberInstance.Equals("1"))
            {
                numOfInstance = _binder.RNumberInstance;
            }
            request.MaxCount = numOfInstance;
            request.InstanceType = instanceType;
            request.SecurityGroup = securityGroup;
            request.KeyName = keyPairName;
            // "No Preference" in any letter case leaves Placement unset. Any other value,
            // including an empty string, is sent as the placement.
            if(!availabilityZone.ToLower().Equals("no preference"))
                request.Placement = availabilityZone;
            request.KernelId = kernelID;
            request.RamdiskId = ramDiskID;
            request.UserData = userData;
            // The binder's IsEnable flag is what turns on monitoring for the launched instances.
            request.Monitoring = enableMonitoring;

            List<EC2RunningInstanceConstruct> runInstances = null;
            try
            {
                ThreadExecution.Execute(delegate {
                    runInstances = conn.LaunchInstance(request);
                }, this);
            }
			catch (AmAbortException)
			{
				throw;
			}
			catch (Exception ex)
            {
                ErrorArgs arg = new ErrorArgs();
                // The key pair and security group names go into ErrorArgs because the duplicate
                // and not-found mappings in GetEC2Error quote them in their messages.
                arg.KeyPairName = keyPairName;
                arg.SecurityGroupName = securityGroup;
                GetEC2Error(ex, arg);
            }

            if (!string.IsNullOrEmpty(datasetName))
            {
                // 29 columns, one for each field written in CreateRow below and in the same order.
                // One row is added per launched instance.
                DataSet dataset = new DataSet("AmiLaunchIndex", "Architecture", "GroupName", "ImageID", "InstanceID", "InstanceLifecycle", "InstanceState"
                    , "InstanceType", "IPAddress",  "KernelID", "KeyName", "LaunchTime", "OwnerID", "Placement", "Platform", "PrivateDnsName", "PrivateIPAddress", "ProductCode"
                    , "PublicDnsName", "RamdiskID", "RequesterID", "ReservationID", "RootDeviceName", "RootDeviceType", "SpotInstanceRequestID", "StateReason", "StateTransitionReason", "SubnetID", "VpcID");
                if (runInstances != null && runInstances.Count > 0)
                {
                    foreach (EC2RunningInstanceConstruct runningInstanceConstruct in runInstances)
                        dataset.Rows.Add(dataset.CreateRow(runningInstanceConstruct.AmiLaunchIndex
                       , runningInstanceConstruct.Architecture
                       , runningInstanceConstruct.GroupName
                       , runningInstanceConstruct.ImageId
                       , runningInstanceConstruct.InstanceId
                       , runningInstanceConstruct.InstanceLifecycle
                       , runningInstanceConstruct.InstanceState
                       , runningInstanceConstruct.InstanceType
                       , runningInstanceConstruct.IpAddress
                       , runningInstanceConstruct.KernelId
                       , runningInstanceConstruct.KeyName
                       , runningInstanceConstruct.LaunchTime
                       , runningInstanceConstruct.OwnerId
                       , runningInstanceConstruct.Placement
                       , runningInstanceConstruct.Platform
                       , runningInstanceConstruct.PrivateDnsName
                       , runningInstanceConstruct.PrivateIpAddress
                       , runningInstanceConstruct.ProductCode
                       , runningInstanceConstruct.PublicDnsName
                       , runningInstanceConstruct.RamdiskId
                       , runningInstanceConstruct.RequesterId
                       , runningInstanceConstruct.ReservationId
                       , runningInstanceConstruct.RootDeviceName
                       , runningInstanceConstruct.RootDeviceType
                       , runningInstanceConstruct.SpotInstanceRequestId
                       , runningInstanceConstruct.StateReason
                       , runningInstanceConstruct.StateTransitionReason
                       , runningInstanceConstruct.SubnetId
                       , runningInstanceConstruct.VpcId
                        ));
                }

                // Created even when no instance rows were returned, so a dataset name always
                // yields a dataset after a successful launch.
                CreateDataset(datasetName, dataset);
            }
            this.Progress = ProgressValue.RESULTCREATED;
        }
    }

    [ActivityRuntime(Executes = typeof(StartInstanceActivity))]
    public class StartInstanceRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
			StartInstanceBinder _binder = (StartInstanceBinder)args.Binder;
            EC2ConfigConstruct config = GetEC2Client(_binder);

            this.Progress = 30;
            EC2Client conn = new EC2Client();
            conn.ConnectToAmazon(config);
            string instanceID = _binder.RInstanceID;
            string datasetName = _binder.Dataset;
            Log(R.ActivityRunningEC2StartInstance, instanceID);

            List<EC2InstanceStateChangeConstruct> insState = null;
            try
            {
                ThreadExecution.Execute(delegate {
                    insState = conn.StartInstance(instanceID);
                }, this);
            }
			catch (AmAbortException)
			{
				throw;
			}
			catch (Exception ex)
            {
                ErrorArgs arg = new ErrorArgs();
                // Lets the instance-not-found mapping in GetEC2Error name the instance in its
                // message.
                arg.EC2InstanceId = instanceID;
                GetEC2Error(ex, arg);
            }

            if (!string.IsNullOrEmpty(datasetName))
            {
                // One row per returned state change, giving the instance ID with its state after
                // and before the request.
                DataSet dataset = new DataSet("InstanceID", "CurrentState", "PreviousState");
                if (insState != null && insState.Count > 0)
                {
                    foreach (EC2InstanceStateChangeConstruct instanceStateChangeConstruct in insState)
                        dataset.Rows.Add(dataset.CreateRow(
                        instanceStateChangeConstruct.InstanceId
                       , instanceStateChangeConstruct.CurrentState
                       , instanceStateChangeConstruct.PreviousState
                        ));
                }

                CreateDataset(datasetName, dataset);
            }
            this.Progress = ProgressValue.RESULTCREATED;
        }
    }

    [ActivityRuntime(Executes = typeof(StopInstanceActivity))]
    public class StopInstanceRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
			StopInstanceBinder _binder = (StopInstanceBinder)args.Binder;
            EC2ConfigConstruct config = GetEC2Client(_binder);

            this.Progress = 30;
            EC2Client conn = new EC2Client();
            conn.ConnectToAmazon(config);
            string instanceID = _binder.RInstanceID;
            string datasetName = _binder.Dataset;
            // The binder's IsForce flag is passed together with the instance ID to StopInstance.
            bool force = _binder.IsForce;
            Log(R.ActivityRunningEC2StopInstance, instanceID);

            List<EC2InstanceStateChangeConstruct> insState = null;
            try
            {
                ThreadExecution.Execute(delegate {
                    insState = conn.StopInstance(instanceID, force);
                }, this);
            }
			catch (AmAbortException)
			{
				throw;
			}
			catch (Exception ex)
            {
                ErrorArgs arg = new ErrorArgs();
                // As with starting, only the instance ID is known to the error mapping.
                arg.EC2InstanceId = instanceID;
                GetEC2Error(ex, arg);
            }

            if (!string.IsNullOrEmpty(datasetName))
            {
                // Uses the same three-column layout as the start and terminate datasets, so their
                // results can be read alike.
                DataSet dataset = new DataSet("InstanceID", "CurrentState", "PreviousState");
                if (insState != null && insState.Count > 0)
                {
                    foreach (EC2InstanceStateChangeConstruct instanceStateChangeConstruct in insState)
                        dataset.Rows.Add(dataset.CreateRow(
                        instanceStateChangeConstruct.InstanceId
                       , instanceStateChangeConstruct.CurrentState
                       , instanceStateChangeConstruct.PreviousState
                        ));
                }

                CreateDataset(datasetName, dataset);
            }
            this.Progress = ProgressValue.RESULTCREATED;
        }
    }

    [ActivityRuntime(Executes = typeof(TerminateInstanceActivity))]
    public class TerminateInstanceRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
			TerminateInstanceBinder _binder = (TerminateInstanceBinder)args.Binder;
            EC2ConfigConstruct config = GetEC2Client(_binder);

            this.Progress = 30;
            EC2Client conn = new EC2Client();
            conn.ConnectToAmazon(config);
            string instanceID = _binder.RInstanceID;
            string datasetName = _binder.Dataset;
            Log(R.ActivityRunningEC2TerminateInstance, instanceID);

            List<EC2InstanceStateChangeConstruct> insState = null;
            try
            {
                ThreadExecution.Execute(delegate {
                    insState = conn.TerminateInstance(instanceID);
                }, this);
            }
			catch (AmAbortException)
			{
				throw;
			}
			catch (Exception ex)
            {
                ErrorArgs arg = new ErrorArgs();
                // A wrong or missing instance ID surfaces as the instance-not-found error with
                // this ID in the message.
                arg.EC2InstanceId = instanceID;
                GetEC2Error(ex, arg);
            }

            if (!string.IsNullOrEmpty(datasetName))
            {
                DataSet dataset = new DataSet("InstanceID", "CurrentState", "PreviousState");
                // A null or empty list leaves a dataset with its headers and no rows.
                if (insState != null && insState.Count > 0)
                {
                    foreach (EC2InstanceStateChangeConstruct instanceStateChangeConstruct in insState)
                        dataset.Rows.Add(dataset.CreateRow(
                        instanceStateChangeConstruct.InstanceId
                       , instanceStateChangeConstruct.CurrentState
                       , instanceStateChangeConstruct.PreviousState
                        ));
                }

                CreateDataset(datasetName, dataset);
            }
            this.Progress = ProgressValue.RESULTCREATED;
        }
    }

    [ActivityRuntime(Executes = typeof(RebootInstanceActivity))]
    public class RebootInstanceRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
			RebootInstanceBinder _binder = (RebootInstanceBinder)args.Binder;
            EC2ConfigConstruct config = GetEC2Client(_binder);

            this.Progress = 30;
            EC2Client conn = new EC2Client();
            conn.ConnectToAmazon(config);
            string instanceID = _binder.RInstanceID;
            Log(R.ActivityRunningEC2RebootInstance, instanceID);

            try
            {
                ThreadExecution.Execute(delegate {
                    // RebootInstance returns nothing that is kept. Success shows only as the
                    // absence of an exception, and no dataset is written.
                    conn.RebootInstance(instanceID);
                }, this);
            }
			catch (AmAbortException)
			{
				throw;
			}
			catch (Exception ex)
            {
                ErrorArgs arg = new ErrorArgs();
                arg.EC2InstanceId = instanceID;
                GetEC2Error(ex, arg);
            }
            // Set only after the reboot call returned, since any failure has already been rethrown
            // by GetEC2Error.
            this.Progress = ProgressValue.RESULTCREATED;
        }
    }
}
