-- The 2.1 database (db_default.s3db, the one a new install starts from).
create table configs ( key text primary key , val text );
create table store ( id integer primary key , api text , name text , keywords text , autoPutOn text , sendEmail text , headerTpl text default '' , goodsTpl text default '【卡：{数据1} 密：{数据2}】' );
create table items ( id integer primary key , number text , pwd text , store_id integer , order_id text );
create table orders ( id integer primary key , src text , order_id text , subject text , status text , item_id integer , message text , finish_time text );
