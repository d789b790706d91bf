/*
 * Keeps two ordered hook lists. Actions added with BeforeRequest run on a RequestBuilder through
 * ExecuteBeforeRequest, and actions added with AfterResponse run on an error and response pair
 * through ExecuteAfterResponse. Both registration methods return this, so calls can be chained.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BELNEZA.Client
{
    public class ClientMiddleware
    {
        private List<System.Action<RequestBuilder>> _requestMiddlewares = new List<System.Action<RequestBuilder>>();
        private List<System.Action<ResponseError, BaseResponseWrapper>> _responseMiddlewares = new List<System.Action<ResponseError, BaseResponseWrapper>>();

        public ClientMiddleware BeforeRequest(System.Action<RequestBuilder> action)
        {
            _requestMiddlewares.Add(action);
            return this;
        }

        public ClientMiddleware AfterResponse(System.Action<ResponseError, BaseResponseWrapper> action)
        {
            _responseMiddlewares.Add(action);
            return this;
        }

        /// <summary>
        /// Hooks run in the order they were registered; an exception in one stops the rest.
        /// </summary>
        public void ExecuteBeforeRequest(RequestBuilder requestBuilder)
        {
            for (int i = 0; i < _requestMiddlewares.Count; i++)
            {
                _requestMiddlewares[i](requestBuilder);
            }
        }

        public void ExecuteAfterResponse(ResponseError error, BaseResponseWrapper baseResponse)
        {
            for (int i = 0; i < _responseMiddlewares.Count; i++)
            {
                _responseMiddlewares[i](error, baseResponse);
            }
        }
    }
}
