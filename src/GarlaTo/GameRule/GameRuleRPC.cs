/*
 * Routes remote procedure calls between peers to whichever game rule is currently observed, using
 * reflection to find the rule's methods marked with the RPC attribute. A sender packs the method
 * name and arguments into one byte array and sends it to the single InvokeMethodRPC entry point.
 * The receiver unpacks the bytes and invokes the named method on the observed rule. Calls that
 * arrive before a rule is observed are queued and replayed once one is assigned. One component is
 * kept as a static instance, and network serialization is forwarded to the observed rule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarlaTo.Common;
using UnityEngine;
using NetworkSerialization;
using UnityEngine.Networking;

namespace GarlaTo.GameRule
{
	// Sends RPC calls to observed game rule
	[RequireComponent(typeof(NetworkView))]
	public class GameRuleRPC : BSObjectBehaviour
	{
		/// <summary>
		/// Holds a call that arrived while no rule was observed, so it can be replayed in arrival
		/// order later.
		/// </summary>
		class RPCMethod
		{
			public string name;
			public object[] args;
			public RPCMethod(string methodName, params object[] args)
			{
				this.name = methodName;
				this.args = args;
			}
		}
		Queue rpcQueue = new Queue();
		Dictionary<string, System.Reflection.MethodInfo> rpcMethodDict = new Dictionary<string, System.Reflection.MethodInfo>();
		GameRuleBase observing;
		public int _RPCQueueCount;
		public GameRuleBase Observing
		{
			get
			{
				return observing;
			}
			set
			{
				// Assigning a different rule rebuilds the method table and replays queued calls;
				// assigning the same rule again does nothing.
				if (observing != value)
				{
					observing = value;
					InitializeDictionary();
				}
			}
		}

		static GameRuleRPC instance;

		public static GameRuleRPC Instance
		{
			get
			{
				return instance;
			}
			protected set
			{
				if (value != instance)
				{
					// When a second component registers, the earlier one's game object is
					// destroyed over the network and the new one takes its place.
					if (instance)
					{
						Debug.LogError("Only one instance of " + typeof(GameRuleRPC).ToString() + " allowed. Deleting old one...");
						Network.Destroy(instance.gameObject);
					}
					instance = value;
				}
			}
		}

		void InitializeDictionary()
		{
			if (Observing)
			{
				this.rpcMethodDict.Clear();
				// Both public and non-public instance methods are scanned, and only those carrying
				// the RPC attribute become callable by name.
				var methods = Observing.GetType().GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				foreach (var item in methods)
				{
					if (item.GetCustomAttributes(typeof(RPC), true).Length > 0)
						this.rpcMethodDict.Add(item.Name, item);
				}
				// Observing is already set here, so each queued call now reaches the rule instead
				// of being queued again; a failing call is logged and the rest still run.
				while (this.rpcQueue.Count > 0)
				{
					RPCMethod method = (RPCMethod)this.rpcQueue.Dequeue();
					try
					{
						InvokeMethod(method.name, method.args);
					}
					catch (Exception e)
					{
						Debug.LogError(e.ToString(), Observing);
					}
				}
			}
		}

		/// <summary>
		/// Packs the method name and then the arguments into one byte array, converting
		/// NetworkViewID and NetworkPlayer to their serializable structs; a name missing from the
		/// table logs an error and yields null.
		/// </summary>
		byte[] RPCCall(string methodName, params object[] args)
		{
			System.Reflection.MethodInfo method;
			if (this.rpcMethodDict.TryGetValue(methodName, out method))
			{
				List<object> param = new List<object>();
				param.Add(methodName);
				if (args != null)
				{
					for (int i = 0; i < args.Length; ++i)
					{
						if (args[i] != null)
						{
							if (args[i].GetType() == typeof(NetworkViewID))
							{
								param.Add(new SerializableNetworkViewID((NetworkViewID)args[i]));
							}
							else if (args[i].GetType() == typeof(NetworkPlayer))
							{
								param.Add(new SerializableNetworkPlayer((NetworkPlayer)args[i]));
							}
							else param.Add(args[i]);
						}
					}
					return Utils.ObjectToByteArray(param.ToArray());
				}
				return null;
			}
			else
			{
				Debug.LogError("Not found method " + methodName);
			}
			return null;
		}

		public bool RPCCall(string methodName, RPCMode mode, params object[] args)
		{
			try
			{
				// Every call targets the same InvokeMethodRPC on the receiving peers, with the
				// packed bytes as its only argument.
				NetworkViewComponent.RPC("InvokeMethodRPC", mode, new object[]{RPCCall(methodName, args)});
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString(), this);
				return false;
			}
			return true;
		}

		public bool RPCCall(string methodName, NetworkPlayer player, params object[] args)
		{
			try
			{
				NetworkViewComponent.RPC("InvokeMethodRPC", player, new object[]{RPCCall(methodName, args)});
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString(), this);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Queues the call while no rule is observed; otherwise it invokes the named method on the
		/// rule and logs any exception from it, but throws for an unknown name.
		/// </summary>
		void InvokeMethod(string methodName, params object[] args)
		{
			if (!Observing)
			{
				rpcQueue.Enqueue(new RPCMethod(methodName, args));
				return;
			}
			System.Reflection.MethodInfo methodInfo;
			if (rpcMethodDict.TryGetValue(methodName, out methodInfo))
			{
				try
				{
					methodInfo.Invoke(Observing, args);
				}
				catch (System.Exception e)
				{
					Debug.LogError(e.ToString(), Observing);
				}
			}
			else
			{
				throw new ArgumentException("No such method for: " + methodName);
			}
		}

		[RPC]
		void InvokeMethodRPC(byte[] byteData)
		{
			// Only the kinds of values RPCCall sends are read from a peer's bytes.
			object[] args = (object[])Utils.ByteArrayToObject(byteData, typeof(object[]), typeof(string), typeof(int), typeof(float),
				typeof(SerializableNetworkViewID), typeof(SerializableNetworkPlayer));
			if (args.Length == 0)
			{
				Debug.LogError("No method to invoke", this);
				return;
			}
			// Element 0 is the method name because RPCCall puts it first; the remaining elements
			// are turned back into engine types.
			var methodName = (string)args[0];
			List<object> param = new List<object>();
			for (int i = 1; i < args.Length; ++i)
			{
				if (args[i] != null)
				{
					if (args[i].GetType() == typeof(SerializableNetworkViewID))
						param.Add(NetworkSerializationHelpers.ToViewID((SerializableNetworkViewID)args[i]));
					else if (args[i].GetType() == typeof(SerializableNetworkPlayer))
						param.Add(NetworkSerializationHelpers.ToNetworkPlayer((SerializableNetworkPlayer)args[i]));
					else param.Add(args[i]);
				}
			}
			// An empty argument list becomes null, which reflection accepts for parameterless
			// methods.
			InvokeMethod(methodName, param.Count > 0 ? param.ToArray() : null);
		}

		void Awake()
		{
			// Being the observed component sends state synchronization through
			// OnSerializeNetworkView to the current rule.
			NetworkViewComponent.observed = this;
			Instance = this;
			DontDestroyOnLoad(this.gameObject);
		}

		void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
		{
			if (Observing)
				Observing.OnSerializeNetworkView(stream, info);
		}

		void Update()
		{
			// Mirrors the number of pending queued calls into a public field once per frame.
			this._RPCQueueCount = this.rpcQueue.Count;
		}
	}
}
