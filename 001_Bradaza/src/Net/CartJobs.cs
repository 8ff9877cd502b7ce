/*
 * Wraps five cart operations (get, set up, update, remove from and clear) as jobs that check their
 * inputs, send one typed request through InterOpQueueManager and turn the reply bytes into a
 * CartResult. Each constructor stores its inputs and points the inherited function at Execute.
 * Execute fails the job on bad input; otherwise it builds a nested interop object with a NetType,
 * a request message and a callback, and queues it under the job's id. The callback stores the
 * error text, decodes a NetCartResponse through SetResult when the status is Completed, and then
 * signals success or failure. GetResult and GetError read the stored fields. CartParameter and its
 * nested subclasses carry the inputs for update and remove, and CartResult, CartProduct and
 * CartCurrency hold the decoded reply.
 */
using System;
using System.Collections.Generic;
using Bradaza.Utils;
using Bradaza.Core;
using UnityEngine;

namespace Bradaza.Net
{
    #region GetCart
    /// <summary>
    /// Fetches one cart identified by config id and qualifier; the result stays null until the
    /// callback has decoded a reply with a non-null payload.
    /// </summary>
    public class GetCartJob : ApiJobWithResult<CartResult, string>
    {
        /// <summary>
        /// Error text copied from the reply on every callback, success or failure; it stays null
        /// when Execute rejects the input, because that path never reaches the callback.
        /// </summary>
        string message = null;
        /// <summary>
        /// Set only by SetResult; it is null if the job was rejected, failed, or completed with a
        /// null payload.
        /// </summary>
        CartResult result = null;

        ulong cartConfigId = 0;
        string cartQualifier = null;

        internal GetCartJob(ulong cartConfigId, string cartQualifier)
        {
            // Label built from the type's full name and both inputs. For example, config 7 and
            // qualifier "main" give "Bradaza.Net.GetCartJob: cartconfigId = 7, cartQualifier =
            // main", and a null qualifier prints as nothing.
            this.name = String.Format(this.GetType().FullName + ": cartconfigId = {0}, cartQualifier = {1}", cartConfigId, cartQualifier);
            
            this.cartConfigId = cartConfigId;
            this.cartQualifier = cartQualifier;
            // Hands Execute to the base job as its work; the constructor itself sends nothing.
            function = this.Execute;
        }
        public override CartResult GetResult()
        {
            return result;
        }
        public override string GetError()
        {
            return message;
        }

        /// <summary>
        /// Returns null on every path. The outcome is reported only through CompleteWithSuccess or
        /// CompleteWithFailure, either here on bad input or in the reply callback.
        /// </summary>
        Boolean? Execute(Job job)
        {
            // cartConfigId is unsigned, so this rejects only 0; the qualifier is not checked and
            // may be null or empty.
            if (cartConfigId <= 0)
            {
                Debug.LogError("Invalid CartConfigId");
                CompleteWithFailure();
                return null;
            }
            // Bundles the request message with the callback that finishes this job when the queue
            // reports back.
            var getCartTask = new GetCartInterop(cartConfigId, cartQualifier)
            {
                CallBack = (_args) =>
                {
                    // Stored before the status check, so GetError can return text even after a
                    // successful completion.
                    message = _args.ErrorMessage;
                    if (_args.Status == OperationStatus.Completed)
                    {
                        // A completed reply with a null payload still counts as success and leaves
                        // GetResult null. SetResult runs before CompleteWithSuccess so the result
                        // is in place when success is signalled; if parsing throws, the completion
                        // call is never reached.
                        if (_args.Result != null)
                            SetResult(_args.Result);
                        CompleteWithSuccess();
                    }
                    else
                        CompleteWithFailure();
                }
            };
            // Queues the request tagged with this job's id; the job completes only when the
            // callback above runs.
            InterOpQueueManager.Instance.RequestTask(getCartTask, job.id);
            return null;
        }

        /// <summary>
        /// Decodes the raw reply into a fresh CartResult, replacing any earlier one. products and
        /// validCurrencies are always new lists, empty when the reply lists none, and keep the
        /// reply's order.
        /// </summary>
        void SetResult(byte[] data)
        {
            var responseRsp = Net.Messages.NetCartResponse.Parser.ParseFrom(data);
            result = new CartResult()
            {
                customerID = responseRsp.CustomerID,
                qualifier = responseRsp.Qualifier,
                cartConfigID = responseRsp.CartConfigID,
                subtotal = responseRsp.DisplaySubTotal,
                calcedTotal = responseRsp.DisplayCalcedTotal,
                createdTime = responseRsp.CreatedTime,
                lastModifiedTime = responseRsp.LastModifiedTime,
                salesVersion = responseRsp.SalesVersion,
                products = new List<CartProduct>(),
                currency = responseRsp.Currency,
                validCurrencies = new List<CartCurrency>(),
                isEmpty = responseRsp.IsEmpty
            };
            // Each reply product becomes a CartProduct; prices are copied as the reply's display
            // strings, not as numbers.
            foreach (var p in responseRsp.Products)
            {
                var product = new CartProduct()
                {
                    productID = p.ProductID,
                    name = p.Name,
                    sku = p.Sku,
                    productOptions = p.ProductOptions,
                    type = p.Type,
                    imageURL = p.ImageURL,
                    basePrice = p.DisplayBasePrice,
                    price = p.DisplayPrice,
                    qty = p.Qty,
                    createdTime = p.CreatedTime,
                };
                result.products.Add(product);
            }

            // Currencies are copied field by field in reply order, with none filtered out.
            foreach (var c in responseRsp.ValidCurrencies)
            {
                var currency = new CartCurrency()
                {
                    currency = c.Currency,
                    name = c.Name,
                    symbol = c.Symbol,
                    decimalPoints = c.DecimalPoints,
                    isVirtual = c.IsVirtual
                };
                result.validCurrencies.Add(currency);
            }
        }

        /// <summary>
        /// Pairs the GetCart message type with a NetCartRequest; ClearCartInterop sends the same
        /// message class under a different NetType.
        /// </summary>
        class GetCartInterop : NetRequestInterOpEventArgs
        {
            public GetCartInterop(ulong cartConfigId, string cartQualifier)
            {
                NetType = Core.Net.Type.GetCart;
                Message = new Net.Messages.NetCartRequest()
                {
                    CartConfigId = cartConfigId,
                    CartQualifier = cartQualifier
                };
            }
        }
    }
    #endregion

    #region SetupCart
    /// <summary>
    /// Same flow as GetCartJob, but it also sends a currency, which must be non-empty.
    /// </summary>
    public class SetupCartJob : ApiJobWithResult<CartResult, string>
    {
        string message = null;
        CartResult result = null;
        ulong cartConfigId = 0;
        string cartQualifier = null;
        string currency = null;

        internal SetupCartJob(ulong cartConfigId, string currency, string cartQualifier)
        {
            // The label records all three inputs, so a currency of "x" shows up as "currency = x".
            this.name = String.Format(this.GetType().FullName + ": cartconfigId = {0}, currency = {1}, cartQualifier = {2}", cartConfigId, currency, cartQualifier);
            
            this.cartConfigId = cartConfigId;
            this.cartQualifier = cartQualifier;
            this.currency = currency;
            function = this.Execute;
        }
        public override CartResult GetResult()
        {
            return result;
        }
        public override string GetError()
        {
            return message;
        }

        Boolean? Execute(Job job)
        {
            // Both checks must pass. Config id 0, or a null or empty currency, fails the job
            // without sending anything, while the qualifier is passed through unchecked.
            if (cartConfigId <= 0 || String.IsNullOrEmpty(currency))
            {
                Debug.LogError("Invalid CartConfigId or Currency");
                CompleteWithFailure();
                return null;
            }
            var getCartTask = new SetupCartInterop(cartConfigId, currency, cartQualifier)
            {
                CallBack = (_args) =>
                {
                    message = _args.ErrorMessage;
                    if (_args.Status == OperationStatus.Completed)
                    {
                        if (_args.Result != null)
                            SetResult(_args.Result);
                        CompleteWithSuccess();
                    }
                    else
                        CompleteWithFailure();
                }
            };
            InterOpQueueManager.Instance.RequestTask(getCartTask, job.id);
            return null;
        }

        void SetResult(byte[] data)
        {
            // Setup replies are decoded as NetCartResponse, the same message the other four cart
            // jobs parse, so every cart job yields a CartResult of the same form.
            var responseRsp = Net.Messages.NetCartResponse.Parser.ParseFrom(data);
            result = new CartResult()
            {
                customerID = responseRsp.CustomerID,
                qualifier = responseRsp.Qualifier,
                cartConfigID = responseRsp.CartConfigID,
                subtotal = responseRsp.DisplaySubTotal,
                calcedTotal = responseRsp.DisplayCalcedTotal,
                createdTime = responseRsp.CreatedTime,
                lastModifiedTime = responseRsp.LastModifiedTime,
                salesVersion = responseRsp.SalesVersion,
                products = new List<CartProduct>(),
                currency = responseRsp.Currency,
                validCurrencies = new List<CartCurrency>(),
                isEmpty = responseRsp.IsEmpty
            };
            foreach (var p in responseRsp.Products)
            {
                // This mapping copies sku, as GetCartJob and ClearCartJob do.
                var product = new CartProduct()
                {
                    productID = p.ProductID,
                    name = p.Name,
                    sku = p.Sku,
                    productOptions = p.ProductOptions,
                    type = p.Type,
                    imageURL = p.ImageURL,
                    basePrice = p.DisplayBasePrice,
                    price = p.DisplayPrice,
                    qty = p.Qty,
                    createdTime = p.CreatedTime,
                };
                result.products.Add(product);
            }

            foreach (var c in responseRsp.ValidCurrencies)
            {
                var currency = new CartCurrency()
                {
                    currency = c.Currency,
                    name = c.Name,
                    symbol = c.Symbol,
                    decimalPoints = c.DecimalPoints,
                    isVirtual = c.IsVirtual
                };
                result.validCurrencies.Add(currency);
            }
        }

        class SetupCartInterop : NetRequestInterOpEventArgs
        {
            public SetupCartInterop(ulong cartConfigId, string currency, string cartQualifier)
            {
                // Unlike get and clear, setup uses its own request message, which adds the
                // currency.
                NetType = Core.Net.Type.SetupCart;
                Message = new Net.Messages.NetSetupCartRequest()
                {
                    CartConfigId = cartConfigId,
                    Currency = currency,
                    CartQualifier = cartQualifier
                };
            }
        }
    }
    #endregion

    #region UpdateCart
    /// <summary>
    /// Changes one product line in a cart from an UpdateCartParameter, which is read both in
    /// Execute and when the request is built.
    /// </summary>
    public class UpdateCartJob : ApiJobWithResult<CartResult, string>
    {
        string message = null;
        CartResult result = null;

        /// <summary>
        /// Held by reference, so whatever the caller has set on it by the time Execute runs is what
        /// gets validated and sent.
        /// </summary>
        UpdateCartParameter cart = null;

        internal UpdateCartJob(UpdateCartParameter cart)
        {
            // Unlike the get and setup jobs, the label carries no parameter values.
            this.name = String.Format(this.GetType().FullName);
            this.cart = cart;
            function = this.Execute;
        }
        public override CartResult GetResult()
        {
            return result;
        }
        public override string GetError()
        {
            return message;
        }

        Boolean? Execute(Job job)
        {
            // cart must be non-null here because Valid is called on it directly; an invalid
            // parameter fails the job without queuing a request.
            if (!cart.Valid())
            {
                Debug.LogError("Invalid UpdateCartJob cart");
                CompleteWithFailure();
                return null;
            }
            var getCartTask = new UpdateCartInterop(cart)
            {
                CallBack = (_args) =>
                {
                    message = _args.ErrorMessage;
                    if (_args.Status == OperationStatus.Completed)
                    {
                        if (_args.Result != null)
                            SetResult(_args.Result);
                        CompleteWithSuccess();
                    }
                    else
                        CompleteWithFailure();
                }
            };
            InterOpQueueManager.Instance.RequestTask(getCartTask, job.id);
            return null;
        }

        void SetResult(byte[] data)
        {
            var responseRsp = Net.Messages.NetCartResponse.Parser.ParseFrom(data);
            result = new CartResult()
            {
                customerID = responseRsp.CustomerID,
                qualifier = responseRsp.Qualifier,
                cartConfigID = responseRsp.CartConfigID,
                subtotal = responseRsp.DisplaySubTotal,
                calcedTotal = responseRsp.DisplayCalcedTotal,
                createdTime = responseRsp.CreatedTime,
                lastModifiedTime = responseRsp.LastModifiedTime,
                salesVersion = responseRsp.SalesVersion,
                products = new List<CartProduct>(),
                currency = responseRsp.Currency,
                validCurrencies = new List<CartCurrency>(),
                isEmpty = responseRsp.IsEmpty
            };
            foreach (var p in responseRsp.Products)
            {
                // This mapping copies sku.
                var product = new CartProduct()
                {
                    productID = p.ProductID,
                    name = p.Name,
                    sku = p.Sku,
                    productOptions = p.ProductOptions,
                    type = p.Type,
                    imageURL = p.ImageURL,
                    basePrice = p.DisplayBasePrice,
                    price = p.DisplayPrice,
                    qty = p.Qty,
                    createdTime = p.CreatedTime,
                };
                result.products.Add(product);
            }

            foreach (var c in responseRsp.ValidCurrencies)
            {
                var currency = new CartCurrency()
                {
                    currency = c.Currency,
                    name = c.Name,
                    symbol = c.Symbol,
                    decimalPoints = c.DecimalPoints,
                    isVirtual = c.IsVirtual
                };
                result.validCurrencies.Add(currency);
            }
        }

        class UpdateCartInterop : NetRequestInterOpEventArgs
        {
            public UpdateCartInterop(UpdateCartParameter cart)
            {
                // Copies each parameter field into the request; the qualifier is an empty string
                // from CartParameter unless the caller changes it.
                NetType = Core.Net.Type.UpdateCart;
                Message = new Net.Messages.NetUpdateCartRequest()
                {
                    CartConfigId = cart.cartConfigId,
                    ProductId = cart.productId,
                    ProductOptions = cart.productOptions,
                    ProductQty = cart.productQty,
                    CartQualifier = cart.cartQualifier
                };
            }
        }
        /// <summary>
        /// Inputs for an update: product id, quantity and options, on top of the inherited cart
        /// config id and qualifier.
        /// </summary>
        public class UpdateCartParameter : CartParameter
        {
            public UInt64 productId;
            public UInt32 productQty;
            public string productOptions;

            public UpdateCartParameter()
            {
            }

            public override bool Valid()
            {
                // All four conditions must hold, and the unsigned fields can fail only by being 0.
                // For example, cartConfigId 3, productId 10, productOptions "" and productQty 2 is
                // rejected for the empty options. The base Valid is not called; its config id
                // check is repeated here instead.
                if (this.cartConfigId <= 0 ||
                    this.productId <= 0 ||
                    String.IsNullOrEmpty(this.productOptions) ||
                    this.productQty <= 0)
                    return false;

                return true;
            }
        }
    }
    #endregion

    #region RemoveFromCart
    /// <summary>
    /// Removes one product line from a cart; it follows UpdateCartJob's flow but sends no quantity.
    /// </summary>
    public class RemoveFromCartJob : ApiJobWithResult<CartResult, string>
    {
        /// <summary>
        /// These two fields are public, so callers can read them directly as well as through
        /// GetError and GetResult.
        /// </summary>
        public string message = null;
        public CartResult result = null;

        RemoveCartParameter cart = null;

        internal RemoveFromCartJob(RemoveCartParameter cart)
        {
            this.name = String.Format(this.GetType().FullName);
            this.cart = cart;
            function = this.Execute;
        }
        public override CartResult GetResult()
        {
            return result;
        }
        public override string GetError()
        {
            return message;
        }

        /// <summary>
        /// Same flow as UpdateCartJob.Execute: a null cart throws at Valid, and an invalid one
        /// fails the job without sending.
        /// </summary>
        Boolean? Execute(Job job)
        {
            if (!cart.Valid())
            {
                Debug.LogError("Invalid RemoveFromCartJob cart");
                CompleteWithFailure();
                return null;
            }
            var removeFromCartTask = new RemoveFromCartInterop(cart)
            {
                CallBack = (_args) =>
                {
                    message = _args.ErrorMessage;
                    if (_args.Status == OperationStatus.Completed)
                    {
                        if (_args.Result != null)
                            SetResult(_args.Result);
                        CompleteWithSuccess();
                    }
                    else
                        CompleteWithFailure();
                }
            };
            InterOpQueueManager.Instance.RequestTask(removeFromCartTask, job.id);
            return null;
        }

        void SetResult(byte[] data)
        {
            var responseRsp = Net.Messages.NetCartResponse.Parser.ParseFrom(data);
            result = new CartResult()
            {
                customerID = responseRsp.CustomerID,
                qualifier = responseRsp.Qualifier,
                cartConfigID = responseRsp.CartConfigID,
                subtotal = responseRsp.DisplaySubTotal,
                calcedTotal = responseRsp.DisplayCalcedTotal,
                createdTime = responseRsp.CreatedTime,
                lastModifiedTime = responseRsp.LastModifiedTime,
                salesVersion = responseRsp.SalesVersion,
                products = new List<CartProduct>(),
                currency = responseRsp.Currency,
                validCurrencies = new List<CartCurrency>(),
                isEmpty = responseRsp.IsEmpty
            };
            foreach (var p in responseRsp.Products)
            {
                // This mapping copies sku.
                var product = new CartProduct()
                {
                    productID = p.ProductID,
                    name = p.Name,
                    sku = p.Sku,
                    productOptions = p.ProductOptions,
                    type = p.Type,
                    imageURL = p.ImageURL,
                    basePrice = p.DisplayBasePrice,
                    price = p.DisplayPrice,
                    qty = p.Qty,
                    createdTime = p.CreatedTime,
                };
                result.products.Add(product);
            }

            foreach (var c in responseRsp.ValidCurrencies)
            {
                var currency = new CartCurrency()
                {
                    currency = c.Currency,
                    name = c.Name,
                    symbol = c.Symbol,
                    decimalPoints = c.DecimalPoints,
                    isVirtual = c.IsVirtual
                };
                result.validCurrencies.Add(currency);
            }
        }

        class RemoveFromCartInterop : NetRequestInterOpEventArgs
        {
            public RemoveFromCartInterop(RemoveCartParameter cart)
            {
                // Sends the product id and options that identify the line; no quantity field is
                // set.
                NetType = Core.Net.Type.RemoveFromCart;
                Message = new Net.Messages.NetRemoveFromCartRequest()
                {
                    CartConfigId = cart.cartConfigId,
                    ProductId = cart.productId,
                    ProductOptions = cart.productOptions,
                    CartQualifier = cart.cartQualifier
                };
            }
        }
        /// <summary>
        /// Inputs for a removal: product id and options, on top of the inherited config id and
        /// qualifier.
        /// </summary>
        public class RemoveCartParameter : CartParameter
        {
            public UInt64 productId;
            public string productOptions;

            public RemoveCartParameter()
            {
            }

            public override bool Valid()
            {
                // Same rules as the update check minus quantity. For example, cartConfigId 3,
                // productId 0 and options "x" fails on the product id.
                if (this.cartConfigId <= 0 ||
                    this.productId <= 0 ||
                    String.IsNullOrEmpty(this.productOptions))
                    return false;

                return true;
            }
        }
    }
    #endregion

    #region ClearCart
    /// <summary>
    /// Clears a cart identified by config id and qualifier and returns the cart that the reply
    /// describes.
    /// </summary>
    public class ClearCartJob : ApiJobWithResult<CartResult, string>
    {
        string message = null;
        CartResult result = null;

        ulong cartConfigId = 0;
        string cartQualifier = null;

        internal ClearCartJob(ulong cartConfigId, string cartQualifier)
        {
            this.name = String.Format(this.GetType().FullName + ": cartconfigId = {0}, cartQualifier = {1}", cartConfigId, cartQualifier);

            this.cartConfigId = cartConfigId;
            this.cartQualifier = cartQualifier;
            function = this.Execute;
        }
        public override CartResult GetResult()
        {
            return result;
        }
        public override string GetError()
        {
            return message;
        }

        Boolean? Execute(Job job)
        {
            // As in GetCartJob, only a config id of 0 is rejected, and the qualifier is unchecked.
            if (cartConfigId <= 0)
            {
                Debug.LogError("Invalid CartConfigId");
                CompleteWithFailure();
                return null;
            }
            var getCartTask = new ClearCartInterop(cartConfigId, cartQualifier)
            {
                CallBack = (_args) =>
                {
                    message = _args.ErrorMessage;
                    if (_args.Status == OperationStatus.Completed)
                    {
                        if (_args.Result != null)
                            SetResult(_args.Result);
                        CompleteWithSuccess();
                    }
                    else
                        CompleteWithFailure();
                }
            };
            InterOpQueueManager.Instance.RequestTask(getCartTask, job.id);
            return null;
        }
        
        void SetResult(byte[] data)
        {
            var responseRsp = Net.Messages.NetCartResponse.Parser.ParseFrom(data);
            result = new CartResult()
            {
                customerID = responseRsp.CustomerID,
                qualifier = responseRsp.Qualifier,
                cartConfigID = responseRsp.CartConfigID,
                subtotal = responseRsp.DisplaySubTotal,
                calcedTotal = responseRsp.DisplayCalcedTotal,
                createdTime = responseRsp.CreatedTime,
                lastModifiedTime = responseRsp.LastModifiedTime,
                salesVersion = responseRsp.SalesVersion,
                products = new List<CartProduct>(),
                currency = responseRsp.Currency,
                validCurrencies = new List<CartCurrency>(),
                isEmpty = responseRsp.IsEmpty
            };
            foreach (var p in responseRsp.Products)
            {
                var product = new CartProduct()
                {
                    productID = p.ProductID,
                    name = p.Name,
                    sku = p.Sku,
                    productOptions = p.ProductOptions,
                    type = p.Type,
                    imageURL = p.ImageURL,
                    basePrice = p.DisplayBasePrice,
                    price = p.DisplayPrice,
                    qty = p.Qty,
                    createdTime = p.CreatedTime,
                };
                result.products.Add(product);
            }

            foreach (var c in responseRsp.ValidCurrencies)
            {
                var currency = new CartCurrency()
                {
                    currency = c.Currency,
                    name = c.Name,
                    symbol = c.Symbol,
                    decimalPoints = c.DecimalPoints,
                    isVirtual = c.IsVirtual
                };
                result.validCurrencies.Add(currency);
            }
        }

        class ClearCartInterop : NetRequestInterOpEventArgs
        {
            public ClearCartInterop(ulong cartConfigId, string cartQualifier)
            {
                // Shares NetCartRequest with GetCart; only the NetType tells the two requests
                // apart.
                NetType = Core.Net.Type.ClearCart;
                Message = new Net.Messages.NetCartRequest()
                {
                    CartConfigId = cartConfigId,
                    CartQualifier = cartQualifier
                };
            }
        }
    }
    #endregion

    #region CartParameter
    /// <summary>
    /// Base input for the cart jobs that take a parameter object: a cart config id and a qualifier.
    /// </summary>
    public class CartParameter
    {
        public UInt64 cartConfigId;
        public string cartQualifier;
        /// <summary>
        /// Starts the qualifier as an empty string rather than null, so a request built from a
        /// default parameter carries an empty qualifier.
        /// </summary>
        public CartParameter() => cartQualifier = string.Empty;
        /// <summary>
        /// The base rule checks only the config id; the update, remove and checkout subclasses
        /// override it with their own full checks.
        /// </summary>
        public virtual bool Valid()
        {
            if (this.cartConfigId <= 0)
                return false;

            return true;
        }
    }
    /// <summary>
    /// One currency entry copied unchanged from the reply's ValidCurrencies.
    /// </summary>
    public class CartCurrency
    {
        public string currency;
        public string name;
        public string symbol;
        public UInt32 decimalPoints;
        public bool isVirtual;
        public CartCurrency()
        {
        }
    }

    /// <summary>
    /// One product line of a decoded cart, filled from a reply product.
    /// </summary>
    public class CartProduct
    {
        public UInt64 productID;
        public string name;
        public string sku;
        public string productOptions;
        public string type;
        public string imageURL;
        public string basePrice;
        public UInt32 basePriceAmount;
        public string price;
        public UInt32 priceAmount;
        public UInt32 qty;
        public UInt64 createdTime;

        public CartProduct()
        {
        }
    }
    /// <summary>
    /// Decoded cart reply shared by all five cart jobs; subtotal and calcedTotal hold the reply's
    /// display strings.
    /// </summary>
    public class CartResult
    {
        public Int64 customerID;
        public string qualifier;
        public UInt64 cartConfigID;
        public string subtotal;
        public UInt32 subtotalAmount;
        public string calcedTotal;
        public UInt32 calcedTotalAmount;
        public UInt64 createdTime;
        public UInt64 lastModifiedTime;
        public UInt32 salesVersion;
        public List<CartProduct> products;
        public string currency;
        public List<CartCurrency> validCurrencies;
        /// <summary>
        /// Taken from the reply as is; the jobs do not derive it from the products list.
        /// </summary>
        public bool isEmpty;

        public CartResult()
        {
        }
    }
    #endregion
}
