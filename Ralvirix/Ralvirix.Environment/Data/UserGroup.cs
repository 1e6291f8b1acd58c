/*
 * Picks one of three fixed sets of four feature flags from the ForUserGroupId application setting.
 * It caches that choice in a static field, so every read of Current returns the same instance.
 */
namespace Ralvirix.Environment.Data {
    public abstract class UserGroup {
        protected static UserGroup _Current;
        public bool DummyLogin { get; }
        public bool FreeNavigation { get; }
        public bool TestOrderSystem { get; }
        public bool SkipUpdate { get; }
        /// <summary>
        /// Built on the first read and returned unchanged afterwards; _Current is protected, so a
        /// subclass can reassign it and later reads return that object.
        /// </summary>
        public static UserGroup Current { get { return _Current ?? (_Current = DetermineUserGroup()); } }
        public UserGroup(bool dummyLogin, bool freeNavigation, bool testOrderSystem, bool skipUpdate) {
            DummyLogin = dummyLogin;
            FreeNavigation = freeNavigation;
            TestOrderSystem = testOrderSystem;
            SkipUpdate = skipUpdate;
        }
        private static UserGroup DetermineUserGroup() {
            // Only ids 2 and 3 map to named groups; any other value, such as 0 or an unknown id,
            // gives RalvirixCustomer with every flag false.
            switch (Properties.Settings.Default.ForUserGroupId) {
                //RalvirixStaff
                case 2:
                    return new RalvirixStaff();
                //Developer
                case 3:
                    return new Developer();
                //RalvirixCustomer
                default:
                    return new RalvirixCustomer();
            }
        }
    }
    public class Developer : UserGroup {
        public Developer() : base(true, true, true, true) { }
    }
    public class RalvirixStaff : UserGroup {
        public RalvirixStaff() : base(true, false, true, false) { }
    }
    public class RalvirixCustomer : UserGroup {
        public RalvirixCustomer() : base(false, false, false, false) { }
    }
}
