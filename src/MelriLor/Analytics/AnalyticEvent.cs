using System;
using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.Analytics
{
    /// <summary>
    /// A named event plus attributes, built fluently and passed to Analytics.Send. Setting a name
    /// that already exists overwrites the earlier value, so the last write wins.
    /// </summary>
    public class AnalyticEvent
    {
        /// <summary>
        /// Gets the collection of attributes to send with the analytics
        /// </summary>
        /// <value>The attributes.</value>
        public Dictionary<string, IConvertible> Attributes = new Dictionary<string, IConvertible>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalyticEvent"/> class.
        /// </summary>
        /// <param name="name">The name of the analytics.</param>
        public AnalyticEvent(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets the name of the analytics event.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Fluently adds a string value to send with the analytics
        /// </summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="Value">The string value</param>
        /// <returns>The same AnalyticEvent, to allow fluent chaining</returns>
        public AnalyticEvent AddString(string name, string Value)
        {
            // Null or empty strings are logged and dropped rather than stored, so the attribute is
            // simply absent from the sent event.
            if (string.IsNullOrEmpty(Value))
            {
                Log.Error("{0} value was null - Ignoring", name);
                return this;
            }

            Attributes[name] = Value;
            return this;
        }
        
        /// <summary>
        /// Fluently adds an integer value to send with the analytics
        /// </summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="Value">The integer value</param>
        /// <returns>The same AnalyticEvent, to allow fluent chaining</returns>
        public AnalyticEvent AddInt(string name, int Value)
        {
            // Numeric values are boxed as IConvertible; zero and negative values are stored like
            // any other.
            Attributes[name] = Value;
            return this;
        }

        /// <summary>
        /// Fluently adds a float value to send with the analytics
        /// </summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="Value">The floating point value</param>
        /// <returns>The same AnalyticEvent, to allow fluent chaining</returns>
        public AnalyticEvent AddFloat(string name, float Value)
        {
            Attributes[name] = Value;
            return this;
        }

        /// <summary>
        /// Fluently adds a double value to send with the analytics
        /// </summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="Value">The double value</param>
        /// <returns>The same AnalyticEvent, to allow fluent chaining</returns>
        public AnalyticEvent AddDouble(string name, double Value)
        {
            Attributes[name] = Value;
            return this;
        }

        /// <summary>
        /// Fluently adds an attribute. T must be of type int, string or float
        /// </summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="value">The parameter value</param>
        /// <returns>The same AnalyticEvent, to allow fluent chaining</returns>
        public AnalyticEvent Add<T>(string name, T value) where T : IConvertible
        {
            // The empty check only runs when T is exactly string. Other IConvertible types,
            // including a null reference of a non-string type, are stored unchecked.
            if (typeof(T) == typeof(string))
            {
                if (value == null || value.ToString() == string.Empty)
                {
                    Log.Error("{0} value was null", name);
                    return this;
                }
            }
            Attributes[name] = value;
            return this;
        }

        /// <summary>
        /// Submit the analytic
        /// </summary>
        public void Send()
        {
            // Sends through the static Analytics entry point. This instance can still be changed
            // and sent again afterwards.
            Analytics.Send(this);
        }
    }
}
