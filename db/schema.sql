-- ZalbeNo.Common 用到的四张表（EmpSyncIccHelper 的 SQL 读写的列）
CREATE TABLE IF NOT EXISTS tbl_sys_emp (
  ID varchar(64) NOT NULL PRIMARY KEY,
  ORG_ID varchar(64)
);

CREATE TABLE IF NOT EXISTS tbl_epuip_org (
  EPUIP_ID varchar(64) NOT NULL,
  ORG_ID varchar(64) NOT NULL,
  EXTEND2 varchar(8)
);

CREATE TABLE IF NOT EXISTS tbl_sys_emp_icc_sync_state (
  ID varchar(36) NOT NULL PRIMARY KEY,
  EMP_ID varchar(64),
  Device_Code varchar(64),
  Upd_State varchar(2),
  INFO_TYPE varchar(2),
  Operat_Type varchar(2),
  Upd_Time datetime,
  Info_Msg varchar(255)
);

CREATE TABLE IF NOT EXISTS tbl_sys_emp_icc_sync_log (
  ID varchar(36) NOT NULL PRIMARY KEY,
  EMP_ID varchar(64),
  INFO_TYPE varchar(2),
  INFO_TYPE_STR varchar(50),
  POST_URL text,
  POST_RETURN_CODE varchar(20),
  POST_RETURN_MSG text,
  POST_RETURN_TIME datetime,
  createtime datetime DEFAULT CURRENT_TIMESTAMP
);
