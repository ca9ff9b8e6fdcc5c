/*
 * Declares storage of OlapData, added and removed by order ID, on top of IChequeTaskProcessor.
 */
using System;
using Brarovo.Front.Api.Devices;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PublicDataManager
{
    internal interface IOlapDataManager : IChequeTaskProcessor
    {
        void AddOlapData(Guid orderId, OlapData publicData);
        void RemoveOlapData(Guid orderId);
    }
}
