-- The table MySqlDBObject writes, columns in the order of its insert.
CREATE TABLE IF NOT EXISTS processing_list (
  article_number VARCHAR(100) NOT NULL PRIMARY KEY,
  jid VARCHAR(50),
  article_title VARCHAR(500),
  created_date DATETIME,
  modified_date DATETIME,
  publish_date DATETIME,
  issue_date DATETIME,
  last_transmission_date DATETIME,
  process_flag INT NOT NULL DEFAULT 0,
  complete_flag INT NOT NULL DEFAULT 0
);
