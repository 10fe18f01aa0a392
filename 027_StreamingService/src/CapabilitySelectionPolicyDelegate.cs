/*
 * Predicate over an ITopologyGroup; returning true accepts that group under the policy.
 */
using System;
using CyreTro.Os.App;

namespace StreamingService
{
    public delegate Boolean CapabilitySelectionPolicyDelegate(ITopologyGroup group);
}
