-- Schema of a stand-in directory database server (see IfxConnection.cs): one table for each view that the program
-- reads, with the columns that it reads. Load it into "<host>.db" with: sqlite3 <host>.db < standin-schema.sql
-- The locations this server knows; its own location is the row with IsLocal = 1.
CREATE TABLE vw_LocationVms (ObjectId TEXT PRIMARY KEY, DisplayName TEXT, DestinationType INTEGER, HostAddress TEXT,
    LastUsnAck INTEGER, LastUsnReceived INTEGER, LastUsnSent INTEGER, SystemVersion TEXT, SmtpDomain TEXT,
    IsLocal INTEGER NOT NULL DEFAULT 0);
CREATE TABLE vw_Location (ObjectId TEXT PRIMARY KEY);
-- The servers of this server's cluster, itself included.
CREATE TABLE vw_VmsServer (ipAddress TEXT, ServerName TEXT, ClusterState INTEGER, HavePrimaryToken INTEGER);
CREATE TABLE vw_VnmapLocationHttps (LocationObjectId TEXT, RetryQueueSizeCount INTEGER);
CREATE TABLE vw_LocationVpim (ObjectId TEXT PRIMARY KEY, LocationObjectId TEXT, DisplayName TEXT, ipAddress TEXT);

CREATE TABLE vw_GlobalSubscriberSearch (ObjectId TEXT, DisplayName TEXT, DtmfAccessId TEXT, LocationObjectId TEXT,
    DigNetObjectId TEXT);
CREATE TABLE vw_FeederUserObjects (DigNetObjectId TEXT, ObjectVersion INTEGER);
CREATE TABLE vw_Contact (ObjectId TEXT, DisplayName TEXT, DtmfAccessId TEXT, LocationObjectId TEXT, Alias TEXT);
CREATE TABLE vw_FeederContactObjects (LocationObjectId TEXT, Alias TEXT, ObjectVersion INTEGER);
CREATE TABLE vw_DistributionList (ObjectId TEXT, DisplayName TEXT, DtmfAccessId TEXT, LocationObjectId TEXT,
    Alias TEXT, AllowContacts INTEGER);
CREATE TABLE vw_FeederListObjects (LocationObjectId TEXT, Alias TEXT, ObjectVersion INTEGER);
CREATE TABLE vw_DistributionListMember (DistributionListObjectId TEXT, MemberObjectId TEXT);
CREATE TABLE vw_Partition (ObjectId TEXT, Name TEXT, LocationObjectId TEXT);
CREATE TABLE vw_FeederPartitionObjects (LocationObjectId TEXT, Name TEXT, ObjectVersion INTEGER);
CREATE TABLE vw_SearchSpace (ObjectId TEXT, Name TEXT, LocationObjectId TEXT);
CREATE TABLE vw_FeederSearchSpaceObjects (LocationObjectId TEXT, Name TEXT, ObjectVersion INTEGER);
