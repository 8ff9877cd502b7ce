/*
 * Wraps the native event queue: next_event and next_event_wait return the id of a native task as a
 * TaskType, a 32-bit value that converts implicitly to and from unsigned integers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace Bradaza.Core
{
	public static class LLAPI
	{
		public static int add(int a, int b)
		{
			return ApiBase.bradaza_add(a, b);
		}

		public static LLAPI.TaskType next_event()
		{
            return (TaskType)CppAPI32.bradaza_next_event();
		}

        public static LLAPI.TaskType next_event_wait(int ms)
        {
            return (TaskType)ApiBase.bradaza_next_event_wait(ms);
        }

		public struct TaskType
		{
			UInt32 _value;
			/// <summary>
			/// Keeps only the low 32 bits: new TaskType(0x100000005UL).Value is 5.
			/// </summary>
			public TaskType(UInt64 value)
			{ 
				_value = (UInt32)value;
			}

			public TaskType(UInt32 value)
			{
				_value = value;
			}

			public UInt32 Value
			{
				get
				{
					return _value;
				}
				set
				{
					_value = value;
				}
			}

			public static implicit operator TaskType(UInt64 value) 
			{
				return new TaskType(value);
			}

			public static implicit operator TaskType(UInt32 value) 
			{
				return new TaskType(value);
			}

			/// <summary>
			/// Widens the stored 32-bit value, so no information is lost going to ulong.
			/// </summary>
			public static implicit operator ulong(TaskType t)
			{
				return t._value;
			}

			public static implicit operator uint(TaskType t) 
			{
				return t._value;
			}
		}

		internal class ApiBase
		{
            [DllImport("Bradaza")]
            public static extern int bradaza_add(int a, int b);

            [DllImport("Bradaza")]
            public static extern UInt32 bradaza_next_event_wait(int ms);
		}

		internal class CppAPI32 : ApiBase
		{
			[DllImport("Bradaza")]
			public static extern UInt32 bradaza_next_event();
		}

		/// <summary>
		/// Binds the same native entry point as CppAPI32 but with a 64-bit return; next_event above
		/// uses the 32-bit binding.
		/// </summary>
		internal class CppAPI64 : ApiBase
		{
			[DllImport("Bradaza")]
			public static extern UInt64 bradaza_next_event();
		}
	}
}
