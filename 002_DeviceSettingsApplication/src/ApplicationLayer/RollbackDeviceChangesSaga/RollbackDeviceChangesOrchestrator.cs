/*
 * Runs a saga that reverts one device component to its last saved state. The first step restores
 * the device's configurations and modes from the event store's latest snapshot. It also keeps the
 * state from before the rollback and a location specification taken before and after the change.
 * The pivot step restores parameter values, descriptions and mask bits and collects every
 * parameter it visits. The remaining steps reply to the caller, then register, unregister or
 * re-diagnose each parameter with the language service according to how its scope changed, and
 * finally publish an error-state event. Later steps read fields that earlier steps fill, so the
 * registration order must be kept.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Implementations.Saga;
using AgentModel.Messages.EventStore;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Domain;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Device.Commands;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Domain.Parameter.Commands;
using DeviceSettings.Application.Messages;
using DeviceSettings.Application.Messages.Repositories;
using EditorModule.Messages;
using EditorModule.Messages.CommandResults;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using UniformResourceName;
using ChannelInfo = DeviceSettings.Application.Domain.Parameter.ChannelInfo;
using ModeLocation = DeviceSettings.Application.Domain.Device.ModeLocation;

namespace DeviceSettings.Application.ApplicationLayer.RollbackDeviceChangesSaga
{
	/// <summary>
	/// Fields are assigned during a run and never reset, so each instance carries the state of a
	/// single rollback.
	/// </summary>
	internal class RollbackDeviceChangesOrchestrator : Orchestrator
	{
		/// <summary>
		/// Device state captured before any configuration or mode is changed. Compensation restores
		/// from it and the parameter step reads its device id, so both unwrap it and rely on the
		/// first step having set it.
		/// </summary>
		private FunctionalProgramming.Option<DeviceSnapshot> _deviceBeforeRollback;
		/// <summary>
		/// Location specification of the configurations and modes active before the rollback. It is
		/// used to record whether errors existed before, and together with _afterRollbackSpec it
		/// decides whether a parameter enters, leaves or stays in scope.
		/// </summary>
		private Option<ParameterLocationSpecification> _beforeRollbackSpec;
		/// <summary>
		/// The same specification taken after configurations and modes were restored; the final
		/// error check runs against it.
		/// </summary>
		private Option<ParameterLocationSpecification> _afterRollbackSpec;
		/// <summary>
		/// Every parameter passed to the pivot step's update callback, appended in visit order.
		/// UpdateParametersErrors sizes its trigger by this count and fails the saga if the list is
		/// empty.
		/// </summary>
		private FList<BaseParameter> _deviceParameters = FList<BaseParameter>.Empty;
		/// <summary>
		/// Unique ids of parameters and single mask bits whose value was actually reverted. Only
		/// these produce a value-changed message to the language service.
		/// </summary>
		private FList<Guid> _parameterUIdsWithChangedValue = FList<Guid>.Empty;
		/// <summary>
		/// Whether any parameter in the pre-rollback scope had errors; it is compared with the
		/// post-rollback result to choose the event.
		/// </summary>
		private bool _hadErrors;
		/// <summary>
		/// Last exception recorded by a failing step or callback. The compensation outcome handlers
		/// unwrap it into a SystemErrorResult.
		/// </summary>
		private FunctionalProgramming.Option<System.Exception> _failedReason;
		private readonly IEventStore _eventStore;
		private readonly IEventHandler _eventHandler;
		private readonly IRepositoryAgent<Domain.Device.Device> _deviceRepository;
		private readonly IRepositoryAgent<BaseParameter> _parameterRepository;
		private readonly IAgent<ILanguageServerGatewayAdapterMessage> _lspGatewayAdapter;
		private readonly RollbackDeviceChangesContext _context;

		public RollbackDeviceChangesOrchestrator(IAgent<System.Exception> errorHandler,
		                                         IAgent<LogMessage> logAgent,
		                                         IEventStore eventStore,
		                                         IEventHandler eventHandler,
		                                         IRepositoryAgent<Domain.Device.Device> deviceRepository,
		                                         IRepositoryAgent<BaseParameter> parameterRepository,
		                                         IAgent<ILanguageServerGatewayAdapterMessage>  lspGatewayAdapter,
		                                         RollbackDeviceChangesContext context) : base(errorHandler, logAgent)
		{
			_eventStore = eventStore;
			_eventHandler = eventHandler;
			_deviceRepository = deviceRepository;
			_parameterRepository = parameterRepository;
			_context = context;
			_lspGatewayAdapter = lspGatewayAdapter;
			// Registration order is execution order. The device step carries a compensation that
			// reverts its changes, and the parameter step is the pivot with no compensation of its
			// own. The three repeatable steps that follow read fields that the first two filled.
			AddCompensableStep(nameof(RollbackDeviceChanges), RollbackDeviceChanges, CompensateRollbackDeviceChanges);
			AddPivotingStep(nameof(RollbackDeviceParameters), RollbackDeviceParameters);
			AddRepeatableStep(nameof(SendRollbackResult), SendRollbackResult);
			AddRepeatableStep(nameof(UpdateParametersErrors), UpdateParametersErrors);
			AddRepeatableStep(nameof(NotifyAboutErrorStateChanged), NotifyAboutErrorStateChanged);
		}

		private Task RollbackDeviceChanges()
		{
			// Runs inside the repository's update of the device found by component id. A device or
			// saved snapshot that cannot be found becomes an InvalidOperationException. The
			// pre-rollback snapshot and specification are captured before any change, and the
			// post-rollback specification only after both configurations and modes are restored.
			// Reordering these taps would make the two specifications describe the same state.
			return _deviceRepository.Send(new UpdateDeviceByComponentUId(_context.DeviceComponentUId, deviceOption => 
				deviceOption
					.ToResult(() => new InvalidOperationException())
					.Tap(device =>
						 _eventStore
							.Ask<DeviceSnapshot>(new GetLatestSnapshot(device.UniqueId.ToString()))
							.AsOption()
							.IfNone(() => throw new InvalidOperationException())
							.Tap(_ => _deviceBeforeRollback = device.CreateSnapshot())
							.Tap(_ => _beforeRollbackSpec = new ParameterLocationSpecification(
								 device.ConfigurationGroups, 
								 device.GetCurrentConfigurations(),
								 device.GetCurrentModes(), 
								 device.UniqueId))
							.Tap(lastSavedSnapshot => RollbackConfigurations(device, lastSavedSnapshot))
							.Tap(lastSavedSnapshot => RollbackModes(device, lastSavedSnapshot))
							.Tap(_ => _afterRollbackSpec = new ParameterLocationSpecification(
								 device.ConfigurationGroups, 
								 device.GetCurrentConfigurations(),
								 device.GetCurrentModes(), 
								 device.UniqueId)))
					.OnFailure(ex =>
				 {
					 // A failure inside the update callback is stored for the final
					 // SystemErrorResult and starts compensation.
					 _failedReason = ex;
					 return _failedReason.Tap(_ => CompensateSaga());
				 })
					.Ignore(),
				onSuccess: ContinueSaga,
				onFailure: ex =>
						{
							// An error reported by the repository itself is handled the same way
							// as a failing callback.
							_failedReason = ex;
							return _failedReason.Tap(_ => CompensateSaga());
						}));
		}

		/// <summary>
		/// Reverts configurations and modes to the snapshot taken before the rollback, reusing the
		/// same helpers with that snapshot as the target. A reply continues compensation; an error
		/// records the exception and ends in a critical compensation failure.
		/// </summary>
		private Task CompensateRollbackDeviceChanges() => _deviceRepository.Send(new UpdateDeviceByComponentUId(
			_context.DeviceComponentUId,
			deviceOption =>
			{
				// Throws InvalidOperationException when the device is no longer found.
				deviceOption
					.ThrowIfNone<InvalidOperationException>()
					.Tap(device => RollbackConfigurations(device, _deviceBeforeRollback.Unwrap()))
					.Tap(device => RollbackModes(device, _deviceBeforeRollback.Unwrap()))
					.Ignore();
			}, 
			onSuccess: CompensateSaga,
			onFailure: ex =>
			 {
				 _failedReason = ex;
				 return _failedReason.Tap(_ => CriticalCompensationFailure());
			 }));

		private Task RollbackDeviceParameters()
		{
			// First records whether the old scope had errors. It then updates the parameters
			// selected by a specification built with empty group, configuration and mode lists and
			// only the device id. Each parameter with a saved snapshot gets its value and
			// description reverted, and bit masks also have their bits reverted. Every visited
			// parameter is appended to _deviceParameters, with or without a snapshot. The bit-mask
			// cast runs only after the type filter, so plain parameters never reach it.
			return _beforeRollbackSpec
				.ToResult(() => new InvalidOperationException())
				.Tap(beforeRollbackSpec =>
					     _parameterRepository
						     .Ask<bool>(new HasParametersErrorsBySpecification(beforeRollbackSpec))
						     .AsOption()
						     .Tap(hadErrors => _hadErrors = hadErrors)
						     .Tap(_ => _parameterRepository.Send(new UpdateParametersBySpecification(new ParameterLocationSpecification(
								                                                                             FList<ConfigurationGroup>.Empty,
								                                                                             FList<Configuration>.Empty,
								                                                                             FList<InputOutputMode>.Empty,
								                                                                             _deviceBeforeRollback.Unwrap()
									                                                                             .UniqueId),
							     parametersToUpdate => parametersToUpdate
								     .ForEach(baseParameter =>
									              _eventStore
										              .Ask<BaseParameterSnapshot>(new GetLatestSnapshot(baseParameter.UniqueId.ToString()))
										              .AsOption()
										              .Tap(lastSavedSnapshot => RollbackParameter(baseParameter, lastSavedSnapshot))
										              .Where(_ => baseParameter is BitMaskParameter)
										              .Tap(lastSavedSnapshot => RollbackBitsOfMask((BitMaskParameter)baseParameter, (BitMaskParameterSnapshot)lastSavedSnapshot))
										              .MatchAll(() => _deviceParameters = _deviceParameters.AddLast(baseParameter))),
							     onSuccess: _ => ContinueSaga(),
							     onFailure: () => (_failedReason = new InvalidOperationException()).Tap(_ => CompensateSaga())))));
		}

		/// <summary>
		/// Replies to the caller on the context's return channel with only the component id, before
		/// parameter errors are recomputed, then continues.
		/// </summary>
		private Task SendRollbackResult() => _context.ReturnChannel.Send(new RollbackComponentChangesResult
																			{
																				Component = new ProjectComponent
																							{
																								UniqueId = _context.DeviceComponentUId
																							}
																			})
											  .AsTask()
											  .Then(ContinueSaga);

		/// <summary>
		/// With parameters collected, one counting trigger sized to their number continues the saga
		/// once every parameter has signalled, and fails it on an error signal. Each parameter is
		/// dispatched with both specifications, and the saga fails if either specification is
		/// absent. Example: three parameters mean the trigger waits for three signals, one from
		/// each TryUpdateParameterErrors call.
		/// </summary>
		private Task UpdateParametersErrors() => Prelude.Some()
			.Where(_ => !_deviceParameters.IsEmpty)
			.Match(_ => Prelude.Some(Trigger.CreateByCount(_deviceParameters.Count(), ContinueSaga, SagaFailure))
					       .Tap(mainTrigger => _deviceParameters.ForEach(parameter => _beforeRollbackSpec
						       .ToResult(() => new InvalidOperationException())
						       .Map(_afterRollbackSpec.ToResult(() => new InvalidOperationException()),
							       (before, after) => (before, after))
						       .Match(specifications => TryUpdateParameterErrors(parameter, specifications.before, specifications.after, mainTrigger),
							       _ => SagaFailure()))),
				SagaFailure);

		/// <summary>
		/// Asks for errors in the post-rollback scope and compares the answer with _hadErrors.
		/// Errors before but none after publishes ComponentErrorFixedEvent, and none before but
		/// some after publishes ComponentErrorDetectedEvent. An unchanged state publishes nothing,
		/// and the saga continues in every case.
		/// </summary>
		private Task NotifyAboutErrorStateChanged() => _afterRollbackSpec
			.ThrowIfNone<InvalidOperationException>()
			.Map(specification => _parameterRepository.Ask<bool>(new HasParametersErrorsBySpecification(specification)))
			.Map(hasErrors => (HasErrors: hasErrors, HadErrors: _hadErrors))
			.Tap(tuple => tuple switch
			{
				(HasErrors: false, HadErrors: true) => _eventHandler.Send(new ComponentErrorFixedEvent
				{
					ComponentUId = _context.DeviceComponentUId,
					SenderPluginUrn = Urn.FromNss(Constants.PluginName)
				}),
				(HasErrors: true, HadErrors: false) => _eventHandler.Send(new ComponentErrorDetectedEvent
				{
					ComponentUId = _context.DeviceComponentUId,
					SenderPluginUrn = Urn.FromNss(Constants.PluginName)
				}),
				_ => Task.CompletedTask
			})
			.MatchAll(ContinueSaga);

		private Task TryUpdateParameterErrors(
			BaseParameter parameter,
			ParameterLocationSpecification beforeSpecification,
			ParameterLocationSpecification afterSpecification,
			Trigger mainTrigger)
		{
			// Chooses the language-service action from whether the parameter's location satisfied
			// the old and the new specification. Every branch ends in exactly one signal or error
			// signal on mainTrigger, which UpdateParametersErrors counts on.
			return (
				SatisfiedBefore: beforeSpecification.IsSatisfied(parameter.Location), 
				SatisfiedAfter: afterSpecification.IsSatisfied(parameter.Location))
				.AsTask()
				.Then(tuple =>
				 {
					 // In both scopes, only changed values are reported. A parameter newly in
					 // scope is registered, bits before their mask, and one that left scope is
					 // unregistered. A parameter in neither scope just signals. The four cases
					 // cover every combination of the two flags.
					 return tuple.SatisfiedBefore switch
							{
								true when tuple.SatisfiedAfter => NotifyAboutValueChanged(parameter, mainTrigger),
								false when tuple.SatisfiedAfter => (parameter as BitMaskParameter).AsOption()
									.Match(bitMask => RegisterBitMask(bitMask, mainTrigger),
										() => RegisterParameter(parameter.UniqueId, parameter.Value, parameter.ChannelInformation, mainTrigger)),
								true when !tuple.SatisfiedAfter => (parameter as BitMaskParameter).AsOption()
									.Match(bitMask => UnregisterBitMask(bitMask, mainTrigger),
										() => UnregisterParameter(parameter.UniqueId, mainTrigger)),
								false when !tuple.SatisfiedAfter => mainTrigger.Signal(),
							};
				 });
		}

		/// <summary>
		/// Bit masks always go through NotifyAboutBitMaskChanged, because single bits may have been
		/// reverted while the mask's own value was not. A plain parameter is reported only when its
		/// id was recorded as changed; otherwise the trigger is signalled at once.
		/// </summary>
		private Task NotifyAboutValueChanged(BaseParameter parameter, Trigger mainTrigger) => Prelude.Some(_parameterUIdsWithChangedValue.Contains(parameter.UniqueId))
																								  .Tap(parameterValueChanged => (parameter as BitMaskParameter)
																											  .AsOption()
																											  .Match(bitMask => NotifyAboutBitMaskChanged(bitMask, parameterValueChanged, mainTrigger),
																													  () => parameterValueChanged
																															  ? NotifyAboutParameterValueChanged(
																																  parameter.UniqueId,
																																  parameter.Value,
																																  mainTrigger)
																															  : mainTrigger.Signal()))
																								  .Ignore();

		/// <summary>
		/// Uses a nested trigger sized to the mask's bit count. Each changed bit is reported and
		/// its diagnostics pulled, and unchanged bits just signal. After all bits have signalled,
		/// the mask is reported if its own value changed; otherwise the outer trigger is signalled.
		/// Bit errors pass to the outer trigger. Example: four bits with one changed send one bit
		/// message, then wait for four signals before the mask is handled.
		/// </summary>
		private Task NotifyAboutBitMaskChanged(BitMaskParameter bitMask, bool parameterChanged, Trigger mainTrigger) => FunctionalProgramming.Prelude.Some(bitMask.GetBitUIds())
																															   .Map(bitUIds =>
																															   {
																																   return (
																																	   bitUIds,
																																	   bitTrigger:
																																	   Trigger.CreateByCount(bitUIds.Count(),
																																		   () => parameterChanged
																																			   ? NotifyAboutParameterValueChanged(
																																				   bitMask.UniqueId,
																																				   bitMask.Value,
																																				   mainTrigger)
																																			   : mainTrigger.Signal(),
																																		   mainTrigger.SignalError));
																															   })
																															   .Tap(tuple => tuple.bitUIds.ForEach(bitUId => _parameterUIdsWithChangedValue.Contains(bitUId)
																																			     ? _lspGatewayAdapter.Send(new ParameterValueChanged(
																																					                       bitUId,
																																					                       bitMask.GetBitValueBy(bitUId).GetCurrentValue()))
																																				                       .Then(() => PullBitDiagnostics(bitMask.UniqueId, bitUId,
																																					                       tuple.bitTrigger))
																																			     : tuple.bitTrigger.Signal()))
																															   .Ignore();

		/// <summary>
		/// Registers every bit with its own channel property and current value, and pulls
		/// diagnostics for each bit once it is registered. Only after all bits have signalled does
		/// the nested trigger register the mask itself against the outer trigger. A bit
		/// registration error goes straight to the outer trigger's error signal.
		/// </summary>
		private Task RegisterBitMask(BitMaskParameter bitMask, Trigger mainTrigger) =>
			FunctionalProgramming.Prelude.Some(bitMask.GetBitUIds())
										.Map(bitUIds => (bitUIds,
															bitTrigger: Trigger
																			.CreateByCount(bitUIds.Count(),
																				() => RegisterParameter(
																					bitMask.UniqueId,
																					bitMask.Value,
																					bitMask.ChannelInformation,
																					mainTrigger),
																				mainTrigger.SignalError)))
										.Tap(tuple => tuple.bitUIds.ForEach(bitUId => _lspGatewayAdapter.Send(new RegisterParameter(
																																   parameterUId: bitUId,
																																   channelProperty: bitMask
																													                   .GetBitChannelInfoBy(bitUId)
																													                   .ToChannelProperty(),
																																   value: bitMask.GetBitValueBy(bitUId).GetCurrentValue(),
																																   onSuccess: _ =>
																																					 PullBitDiagnostics(
																																						 bitMask.UniqueId,
																																						 bitUId,
																																						 tuple.bitTrigger),
																																   onFailure: tuple.bitTrigger.SignalError))))
										.Ignore();

		/// <summary>
		/// As with registration, the mask is unregistered only after every bit's unregistration has
		/// signalled the nested trigger.
		/// </summary>
		private Task UnregisterBitMask(BitMaskParameter bitMask, Trigger mainTrigger) =>
			FunctionalProgramming.Prelude.Some(bitMask.GetBitUIds())
										.Map(bitUIds => (bitUIds,
															bitTrigger: Trigger
																			.CreateByCount(bitUIds.Count(),
																				() => UnregisterParameter(
																					bitMask.UniqueId,
																					mainTrigger),
																				mainTrigger.SignalError)))
										.Tap(tuple => tuple.bitUIds.ForEach(bitUId => UnregisterParameter(bitUId, tuple.bitTrigger)))
										.Ignore();

		/// <summary>
		/// The diagnostic pull starts only after the value-changed send completes, and that pull is
		/// what signals the trigger.
		/// </summary>
		private Task NotifyAboutParameterValueChanged(System.Guid parameterUId, ParameterValue value, Trigger trigger) =>
			_lspGatewayAdapter.Send(new ParameterValueChanged(
				parameterUId: parameterUId,
				newValue: value.GetCurrentValue()))
							  .Then(() => PullParameterDiagnostic(parameterUId, trigger));

		/// <summary>
		/// The trigger is signalled by the diagnostic pull that follows registration, not by the
		/// registration reply itself; a registration error signals the error instead.
		/// </summary>
		private Task RegisterParameter(System.Guid parameterUId, ParameterValue value, ChannelInfo channelInfo, Trigger trigger) =>
			_lspGatewayAdapter.Send(new RegisterParameter(
				parameterUId: parameterUId,
				channelProperty: channelInfo.ToChannelProperty(),
				value: value.GetCurrentValue(),
				onSuccess: _ =>
							  PullParameterDiagnostic(
								  parameterUId,
								  trigger),
				onFailure: trigger.SignalError));

		/// <summary>
		/// Diagnostics for a bit are stored on its owning mask, found by bitMaskUId, under the
		/// bit's id. If the mask is not found, the failure is recorded and the trigger gets an
		/// error signal. A failed diagnostic request signals success, so it does not fail the saga.
		/// </summary>
		private Task PullBitDiagnostics(System.Guid bitMaskUId, System.Guid bitUId, Trigger trigger) =>
			_lspGatewayAdapter.Send(new PullDiagnostic(
				bitUId,
				diagnostics => Prelude.Some(CreateParameterErrorsBy(diagnostics))
							   .Tap(errors => _parameterRepository.Send(new UpdateParameterByUId(
											   bitMaskUId,
											   parameterOption => parameterOption.ToResult(() => new InvalidOperationException())
											   .Tap(parameter => parameter.Execute(new UpdateInvalidValueBitErrors(bitUId, errors)))
											   .OnFailure(exception =>
											   {
												   _failedReason = exception;
												   return _failedReason.Tap(_ => trigger.SignalError());
											   }),
											   onSuccess: _ => trigger.Signal(),
											   onFailure: trigger.SignalError))),
				onFailure: trigger.Signal));

		/// <summary>
		/// Same flow as for a bit, but the errors are stored on the parameter itself.
		/// </summary>
		private Task PullParameterDiagnostic(System.Guid parameterUId, Trigger trigger) =>
			_lspGatewayAdapter.Send(new PullDiagnostic(
				parameterUId,
				diagnostics => Prelude.Some(CreateParameterErrorsBy(diagnostics))
							   .Tap(errors => _parameterRepository.Send(new UpdateParameterByUId(
											   parameterUId,
											   parameterOption => parameterOption.ToResult(() => new InvalidOperationException())
											   .Tap(parameter => parameter.Execute(new UpdateInvalidValueParameterErrors(errors)))
											   .OnFailure(exception =>
											   {
												   _failedReason = exception;
												   return _failedReason.Tap(_ => trigger.SignalError());
											   }),
											   onSuccess: _ => trigger.Signal(),
											   onFailure: trigger.SignalError))),
				onFailure: trigger.Signal));

		/// <summary>
		/// Signals once the language service confirms unregistration; no diagnostics are pulled for
		/// a parameter leaving scope.
		/// </summary>
		private Task UnregisterParameter(System.Guid parameterUId, Trigger trigger) =>
			_lspGatewayAdapter.Send(new UnregisterParameter(
				parameterUId: parameterUId,
				onSuccess: _ =>
								trigger.Signal(),
				onFailure: trigger.SignalError));

		/// <summary>
		/// Keeps only diagnostics of type Error, each turned into an InvalidValueError with its
		/// message. AddFirst reverses the order: Error A, Warning B, Error C give the list C, A. An
		/// empty array gives an empty list.
		/// </summary>
		private static FList<ParameterError> CreateParameterErrorsBy(ImmutableArray<DiagnosticData> diagnostics) =>
			diagnostics.Aggregate(FList<ParameterError>.Empty, (acc, current) => current.Type is DiagnosticType.Error
																					 ? 
																					 acc.AddFirst(new InvalidValueError(current.Message))
																					 : acc);

		/// <summary>
		/// Completed and failed runs add no message to the return channel.
		/// </summary>
		protected override Task OnSagaCompleted() => Task.CompletedTask;
		protected override Task OnSagaFailed() => Task.CompletedTask;
		/// <summary>
		/// Both compensation outcomes report the recorded exception as a SystemErrorResult. Unwrap
		/// relies on a step having stored _failedReason before compensation began.
		/// </summary>
		protected override Task OnCompensationFailed(string stepName) => _context.ReturnChannel.Send(new SystemErrorResult(_failedReason.Unwrap())).AsTask();
		protected override Task OnCompensationCompleted() => _context.ReturnChannel.Send(new SystemErrorResult(_failedReason.Unwrap())).AsTask();

		/// <summary>
		/// Saved configurations are keyed by configuration group. A group whose current
		/// configuration id differs ordinally from the saved one is switched back. Example: saved
		/// group G maps to "B" while its current id is "A", so one ChangeConfiguration to "B" is
		/// issued; groups already on "B" are left alone.
		/// </summary>
		private static void RollbackConfigurations(Domain.Device.Device device, DeviceSnapshot lastSavedSnapshot)
		{
			lastSavedSnapshot
				.CurrentConfigurations
				.Where(lastSavedConfiguration =>
						   !string.Equals(
							   device.GetCurrentConfigurationBy(lastSavedConfiguration.Key).Id,
							   lastSavedConfiguration.Value,
							   StringComparison.Ordinal))
				.ForEach(lastSavedConfiguration => device.Execute(new ChangeConfiguration(lastSavedConfiguration.Value, lastSavedConfiguration.Key)));
		}

		/// <summary>
		/// Saved modes are keyed by configuration group, configuration and catalog display name.
		/// The current mode is looked up by the key's group and configuration ids and matched on
		/// the display name. No match throws InvalidOperationException, and more than one match
		/// throws from SingleOrDefault. A mode whose id differs ordinally is changed back to the
		/// saved id.
		/// </summary>
		private static void RollbackModes(Domain.Device.Device device, DeviceSnapshot lastSavedSnapshot)
		{
			lastSavedSnapshot
				.CurrentModes
				.Where(lastSavedMode =>
						   !string.Equals(lastSavedMode.Value,
							       (device
									     .GetCurrentModesBy(lastSavedMode.Key.ConfigurationGroupId, lastSavedMode.Key.ConfigurationId)
									     .SingleOrDefault(mode => mode.Location.CatalogDisplayName == lastSavedMode.Key.CatalogDisplayName) ?? throw new InvalidOperationException())
								       .Id,
							       StringComparison.Ordinal))
				.ForEach(lastSavedMode => device.Execute(new ChangeMode(lastSavedMode.Key, lastSavedMode.Value)));
		}

		/// <summary>
		/// Reverts the value when the saved one differs ordinally, and records the id so the change
		/// is later reported to the language service. The description is compared whether or not
		/// the value changed, and a different saved description is restored.
		/// </summary>
		private void RollbackParameter(BaseParameter parameter, BaseParameterSnapshot savedSnapshot)
		{
			Prelude.Some()
				.Where(_ =>
						   Prelude.Some(savedSnapshot.Value.Value)
								 .Where(lastSavedValue => !lastSavedValue.Equals(parameter.Value.Value, StringComparer.Ordinal))
								 .Tap(lastSavedValue => parameter.Execute(new ChangeParameterValue(lastSavedValue)))
								 .Match(_ => true, () => false))
				.Tap(_ => _parameterUIdsWithChangedValue = _parameterUIdsWithChangedValue.AddLast(parameter.UniqueId))
				.MatchAll(() => Prelude.Some()
									  .Where(_ => !string.Equals(savedSnapshot.Description, parameter.Description, StringComparison.Ordinal))
									  .Tap(_ => parameter.Execute(new ChangeParameterDescription(savedSnapshot.Description))));
		}

		/// <summary>
		/// Compares each current bit with the saved bit of the same id, taking current values from
		/// a fresh snapshot of the mask. Bits absent from either side are skipped, and a duplicated
		/// id throws from SingleOrDefault. A differing value is restored and the bit id recorded;
		/// the description is compared and restored independently.
		/// </summary>
		private void RollbackBitsOfMask(BitMaskParameter bitMask, BitMaskParameterSnapshot savedSnapshot)
		{
			bitMask.GetBitUIds().ForEach(bitUId => savedSnapshot
													.BitParameters
													.SingleOrDefault(bit => bit.UniqueId == bitUId)
													.AsOption()
													.Bind(savedBit => bitMask.CreateSnapshot()
																			 .BitParameters
																			 .SingleOrDefault(bit => bit.UniqueId == bitUId)
																			 .AsOption()
																			 .Map(currentBit => (savedBit, currentBit)))
													.Tap(tuple =>
													   {
														   Prelude.Some()
																 .Where(_ => !tuple.savedBit.Value.Value.Equals(tuple.currentBit.Value.Value, StringComparer.Ordinal))
																 .Tap(_ => bitMask.Execute(new ChangeBitParameterValue(tuple.savedBit.Value.Value, bitUId)))
																 .Tap(_ => _parameterUIdsWithChangedValue = _parameterUIdsWithChangedValue.AddLast(bitUId))
																 .MatchAll(() => Prelude.Some()
																					   .Where(_ => !string.Equals(tuple.savedBit.Description, tuple.currentBit.Description, StringComparison.Ordinal))
																					   .Tap(_ => bitMask.Execute(
																							   new ChangeBitDescription(tuple.savedBit.Description,
																													   bitUId))));
													   }));
		}
	}
}
